/*
 * Carries one built notification's texts, activation arguments, optional reply box and button, and
 * the tag and group used to replace it.
 */
using Microsoft.Windows.AppNotifications.Builder;

namespace Microsoft.Windows.AppNotifications;

public sealed class AppNotification
{
    internal (string, string)? textBox; // Input id and placeholder
    internal AppNotificationButton button;
    internal Dictionary<string, string> arguments = [];
    internal List<string> texts = [];

    public string Tag { get; set; } = "";
    public string Group { get; set; } = "";
}
