namespace Acheron;

/// <summary>SVG sources of the system glyphs the toolkit draws itself, drawn as templates in the tint colour.</summary>
public static class SFSymbol
{
    public const string magnifyingglass = """<svg xmlns="http://www.w3.org/2000/svg" width="16" height="16" viewBox="0 0 16 16"><circle cx="6.5" cy="6.5" r="5" fill="none" stroke="black" stroke-width="1.8"/><path d="M10.3 10.3 L14.8 14.8" stroke="black" stroke-width="2" stroke-linecap="round"/></svg>""";

    public const string xmarkCircleFill = """<svg xmlns="http://www.w3.org/2000/svg" width="16" height="16" viewBox="0 0 16 16"><path fill="black" fill-rule="evenodd" d="M8 0a8 8 0 1 1 0 16A8 8 0 0 1 8 0zM5.2 4.1 4.1 5.2 6.9 8l-2.8 2.8 1.1 1.1L8 9.1l2.8 2.8 1.1-1.1L9.1 8l2.8-2.8-1.1-1.1L8 6.9z"/></svg>""";
}
