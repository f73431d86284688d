/*
 * Notification setting states; zero is enabled, and every other value is disabled or unsupported.
 */
namespace Microsoft.Windows.AppNotifications
{
    public enum AppNotificationSetting
    {
        Enabled = 0,
        DisabledForApplication = 1,
        DisabledForUser = 2,
        DisabledByGroupPolicy = 3,
        DisabledByManifest = 4,
        Unsupported = 5
    }
}
