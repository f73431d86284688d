using Acheron;

namespace IxvoTia;

/// <summary>
/// Shared localized nouns, used where an item has no name of its own.
/// </summary>
public static class DaltaliaL10n
{
    public static string photo => "Photo".localized;
    public static string video => "Video".localized;
    public static string audio => "Audio".localized;
    public static string document => "Document".localized;
}
