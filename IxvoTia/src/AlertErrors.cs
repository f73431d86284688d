using Acheron;

namespace IxvoTia;

/// <summary>
/// Shows an error as a plain alert with a single OK button over the given controller.
/// </summary>
public static class AlertErrors
{
    public static void present(AEViewController presenter, string title, string message)
    {
        new Alert(title, message)
            .addAction("OK".localized)
            .present(presenter);
    }
}
