namespace Acheron;

/// <summary>
/// Text alignment styles.
/// </summary>
public enum Alignment {
    /// <summary>Text is aligned to the left edge of the text container.</summary>
    left,

    /// <summary>Text is centered within the text container.</summary>
    center,

    /// <summary>Text is aligned to the right edge of the text container.</summary>
    right,

    /// <summary>
    /// Aligns text using the current language's conventions; left-aligned if the user's preferred language is determined to be left-to-right; right-aligned if the language is right-to-left.
    /// </summary>
    natural,

    /// <summary>Text is aligned to both the left and right margins of the container where supported.</summary>
    justified
}
