namespace IxvoTia;

/// <summary>No-op AppsFlyer attribution stub; tracking is not wired for the Windows port.</summary>
public static class AppsFlyer
{
    /// <summary>
    /// Does nothing; attribution tracking is not wired on this platform.
    /// </summary>
    public static void start() { }

    public static void triggerRegistration() { }

    public static void triggerSubscription(
        decimal amount, string currency, string productID) { }
}
