using Acheron;

namespace IxvoTia;

/// <summary>
/// Font accessors for the Settings screens.
/// </summary>
public static class FontSettings {
    /// <summary>
    /// Row title font: regular 13pt.
    /// </summary>
    public static Font rowTitle => FontDaltalia.regular(13 * Units.S);
}
