/*
 * Fluent builders fill an AppNotification and its single reply button; every setter returns its
 * own instance so calls can chain.
 */
namespace Microsoft.Windows.AppNotifications.Builder;

public sealed class AppNotificationButton(string content)
{
    internal readonly string content = content;
    internal readonly Dictionary<string, string> arguments = [];
    internal string inputId;

    public AppNotificationButton AddArgument(string key, string value)
    {
        // Setting an existing key overwrites its value.
        arguments[key] = value;
        return this;
    }

    public AppNotificationButton SetInputId(string id)
    {
        inputId = id;
        return this;
    }
}

public sealed class AppNotificationBuilder
{
    readonly AppNotification notification = new();

    public AppNotificationBuilder AddArgument(string key, string value)
    {
        notification.arguments[key] = value;
        return this;
    }
    public AppNotificationBuilder AddText(string text)
    {
        notification.texts.Add(text);
        return this;
    }
    public AppNotificationBuilder AddTextBox(string id, string placeHolderText, string title)
    {
        notification.textBox = (id, placeHolderText);
        return this;
    }
    public AppNotificationBuilder AddButton(AppNotificationButton button)
    {
        // Only one button is kept; a second call replaces the first.
        notification.button = button;
        return this;
    }

    /// <summary>
    /// Returns the same instance every time, so later builder calls still change a notification
    /// that was already built.
    /// </summary>
    public AppNotification BuildNotification() => notification;
}
