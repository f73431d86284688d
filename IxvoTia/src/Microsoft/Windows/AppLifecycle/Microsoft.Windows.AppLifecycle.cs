/*
 * Activation kinds with non-contiguous values: 0, 4 and 5.
 */
namespace Microsoft.Windows.AppLifecycle
{
    public enum ExtendedActivationKind
    {
        Launch = 0,
        Protocol = 4,
        AppNotification = 5
    }
}
