namespace IxvoTia;

/// <summary>No-op Facebook attribution stub; tracking is not wired for the Windows port.</summary>
public static class Facebook
{
    public static void configure() { }
    public static void syncTrackingStatus() { }
    /// <summary>
    /// Always false, so callers treat every URL as not handled by this hook.
    /// </summary>
    public static bool handleOpen(Uri url) => false;

    /// <summary>
    /// The method defaults to "Phone"; the call has no effect on this platform.
    /// </summary>
    public static void triggerRegistration(string method = "Phone") { }

    public static void triggerSubscription(
        double amount, string currency, string productID) { }
}
