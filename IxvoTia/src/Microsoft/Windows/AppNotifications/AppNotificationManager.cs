/*
 * Shows notifications through the freedesktop Notifications service on the session D-Bus, and
 * raises NotificationInvoked when one is clicked or answered inline. The first show subscribes to
 * the ActionInvoked, NotificationReplied and NotificationClosed signals and queries server
 * capabilities, then caches both tasks for later calls. Under the gate lock, shown maps server ids
 * back to notifications so that signal handlers can find their arguments. Also under that lock,
 * tagged maps group plus tag to the last id, so a later show replaces that notification and
 * RemoveByTagAndGroupAsync can close it. A NotificationClosed signal drops the matching entries
 * from both maps.
 */
using Acheron;
using Microsoft.Windows.AppNotifications.Builder;
using System.Collections;
using System.Linq;
using System.Net;
using Tmds.DBus.Protocol;
using System.Runtime.InteropServices;
using Windows.Foundation;

namespace Microsoft.Windows.AppNotifications;

// http://developer.gnome.org/notification-spec/
public sealed class AppNotificationManager
{
    public static AppNotificationManager Default { get; } = new();

    const string service = "org.freedesktop.Notifications",
        path = "/org/freedesktop/Notifications";

    // Shown notifications by id, and ids by group + tag
    readonly object gate = new();
    /// <summary>
    /// Filled once Notify returns an id, and emptied by replacement or by the NotificationClosed
    /// signal; removal by tag leaves it until the server reports the close.
    /// </summary>
    readonly Dictionary<uint, AppNotification> shown = [];
    /// <summary>
    /// Keys are group, a U+001F separator, then tag; only notifications with a non-empty tag are
    /// added.
    /// </summary>
    readonly Dictionary<string, uint> tagged = [];

    /// <summary>
    /// Created on the first show and reused afterwards, so a failed query is not retried and is
    /// read as null.
    /// </summary>
    Task<HashSet<string>> capabilities;
    Task listening;

    [DllImport("libc", EntryPoint = "getuid")]
    private static extern uint getuid();

    /// <summary>
    /// Supported when the session bus address variable is set or the per-user bus socket exists
    /// under /run/user/&lt;uid&gt;.
    /// </summary>
    public static bool IsSupported() => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS"))
        || File.Exists($"/run/user/{getuid()}/bus");

    public AppNotificationSetting Setting => IsSupported() ? AppNotificationSetting.Enabled : AppNotificationSetting.Unsupported;

    public event TypedEventHandler<AppNotificationManager, AppNotificationActivatedEventArgs> NotificationInvoked;

    // Nothing to register; the desktop file identifies the app.
    public void Register()
    {
    }
    public void Unregister()
    {
    }
    public void UnregisterAll()
    {
    }

    /// <summary>
    /// The returned task is discarded; show catches and logs its own failures, so callers never see
    /// an exception.
    /// </summary>
    public void Show(AppNotification notification) => show(notification);

    // Closes the notification last shown under this tag and group
    public async Task RemoveByTagAndGroupAsync(string tag, string group)
    {
        uint id;
        lock (gate)
        {
            // The entry is taken out before any await, so two concurrent removals for the same key
            // close the notification at most once.
            if (!tagged.Remove(group + '\u001F' + tag, out id))
                return;
        }
        DBusConnection bus = await Acheron.Bus.session;
        if (bus is null)
            return;
        try
        {
            // D-Bus errors from the server are swallowed, so removal is best effort.
            await bus.CallMethodAsync(close(bus, id));
        }
        catch (DBusExceptionBase)
        {
        }
    }

    /// <summary>
    /// Builds a CloseNotification call whose only argument is the id, with signature "u".
    /// </summary>
    static MessageBuffer close(DBusConnection bus, uint id)
    {
        using MessageWriter writer = bus.GetMessageWriter();
        writer.WriteMethodCallHeader(service, path, service, "CloseNotification", "u");
        writer.WriteUInt32(id);
        return writer.CreateMessage();
    }

    async Task show(AppNotification notification)
    {
        DBusConnection bus = await Acheron.Bus.session;
        if (bus is null)
            return;
        try
        {
            // Subscribing before the first Notify makes sure the signals for the new id are not
            // missed.
            listening ??= listen(bus);
            await listening;
            // A failed capability query yields null, which becomes an empty set: plain text and no
            // inline reply.
            HashSet<string> serverCapabilities = await (capabilities ??= readCapabilities(bus)) ?? [];
            string key = notification.Group + '\u001F' + notification.Tag;
            uint replaces;
            lock (gate)
                tagged.TryGetValue(key, out replaces);
            uint id = await bus.CallMethodAsync(notify(bus, notification, replaces, serverCapabilities),
                static (message, _) => message.GetBodyReader().ReadUInt32());
            lock (gate)
            {
                // The old id is removed before the new one is stored, so a server that reuses the
                // same id still ends with one correct entry.
                if (replaces is not 0)
                    shown.Remove(replaces);
                shown[id] = notification;
                if (notification.Tag.Length > 0)
                    tagged[key] = id;
            }
        }
        catch (Exception exception)
        {
            // This also catches failures rethrown by the cached listening and capabilities tasks.
            Log.print("AppNotificationManager: not shown: " + exception.Message);
        }
    }

    // Markup and inline reply only where the server supports them
    static MessageBuffer notify(DBusConnection bus, AppNotification notification, uint replaces, HashSet<string> serverCapabilities)
    {
        // Inline reply needs a text box, a button and server support; if any is missing, the
        // notification falls back to a click-only one.
        bool formatted = serverCapabilities.Contains("body-markup"),
            inlineable = notification.textBox is not null && notification.button is not null && serverCapabilities.Contains("inline-reply");
        // The first text is the summary and the rest form the body; ["Ann", "Hi", "there"] gives
        // summary "Ann" and body "Hi\nthere".
        string secondary = string.Join('\n', notification.texts.Skip(1));
        using MessageWriter writer = bus.GetMessageWriter();
        // The arguments are app name, replaces id, icon, summary, body, action list, hints
        // dictionary and timeout.
        writer.WriteMethodCallHeader(service, path, service, "Notify", "susssasa{sv}i");
        writer.WriteString("Mitra");
        writer.WriteUInt32(replaces);
        // Icon named after the desktop file
        writer.WriteString(Path.GetFileNameWithoutExtension(Microsoft.Windows.AppLifecycle.ActivationRegistrationManager.desktopFile));
        writer.WriteString(notification.texts.FirstOrDefault() ?? "");
        // When the server renders markup, encoding keeps characters such as < and & in the message
        // text literal.
        writer.WriteString(formatted ? WebUtility.HtmlEncode(secondary) : secondary);
        // Action pairs: "default" for a click, and inline reply where supported
        ArrayStart actions = writer.WriteArrayStart(DBusType.String);
        // Each action is a key followed by its label; the "default" key is what the listener
        // treats as a click.
        writer.WriteString("default");
        writer.WriteString("Open".localized);
        if (inlineable)
        {
            writer.WriteString("inline-reply");
            writer.WriteString(notification.button.content);
        }
        writer.WriteArrayEnd(actions);
        // Hints: desktop entry, category and reply texts
        ArrayStart hints = writer.WriteDictionaryStart();
        writer.WriteDictionaryEntryStart();
        writer.WriteString("desktop-entry");
        writer.WriteVariantString(Path.GetFileNameWithoutExtension(Microsoft.Windows.AppLifecycle.ActivationRegistrationManager.desktopFile));
        writer.WriteDictionaryEntryStart();
        writer.WriteString("category");
        writer.WriteVariantString("im.received");
        if (inlineable)
        {
            writer.WriteDictionaryEntryStart();
            // The x-kde hints label the reply field and its send button with the text box
            // placeholder and the button content.
            writer.WriteString("x-kde-reply-placeholder-text");
            writer.WriteVariantString(notification.textBox.Value.Item2);
            writer.WriteDictionaryEntryStart();
            writer.WriteString("x-kde-reply-submit-button-text");
            writer.WriteVariantString(notification.button.content);
        }
        writer.WriteDictionaryEnd(hints);
        // A timeout of -1 leaves the display time to the server.
        writer.WriteInt32(-1);
        return writer.CreateMessage();
    }

    static async Task<HashSet<string>> readCapabilities(DBusConnection bus)
    {
        try
        {
            return await bus.CallMethodAsync(getCapabilities(bus), static (message, _) => message.GetBodyReader().ReadArrayOfString().ToHashSet());
        }
        catch (DBusExceptionBase)
        {
            return null; // Unknown: plain text
        }
    }

    static MessageBuffer getCapabilities(DBusConnection bus)
    {
        using MessageWriter writer = bus.GetMessageWriter();
        writer.WriteMethodCallHeader(service, path, service, "GetCapabilities");
        return writer.CreateMessage();
    }

    /// <summary>
    /// Each match pairs a body reader that turns the signal into a tuple or an id with a handler
    /// that runs on the parsed value.
    /// </summary>
    async Task listen(DBusConnection bus)
    {
        await bus.AddMatchAsync(match("ActionInvoked"), static (message, _) =>
        {
            Reader reader = message.GetBodyReader();
            return (reader.ReadUInt32(), reader.ReadString());
        }, (error, signal, _, _) =>
        {
            // Only the default action invokes here; inline replies arrive separately through
            // NotificationReplied.
            if (error is not null || signal.Item2 is not "default")
                return;
            // Ids that this manager never showed, or that have already closed, find nothing and
            // are ignored.
            AppNotification notification = this.notification(signal.Item1);
            if (notification is not null)
                invoke(notification.arguments);
        }, ObserverFlags.None);
        await bus.AddMatchAsync(match("NotificationReplied"), static (message, _) =>
        {
            Reader reader = message.GetBodyReader();
            return (reader.ReadUInt32(), reader.ReadString());
        }, (error, signal, _, _) =>
        {
            if (error is not null)
                return;
            // Reply text keyed by the button's input id, else the text box's
            AppNotification notification = this.notification(signal.Item1);
            // The reply is raised with the button's arguments; with text box id "reply" and no
            // input id, the user input is {"reply": text}.
            if (notification?.textBox is (var input, _) && notification.button is AppNotificationButton button)
                invoke(button.arguments, new Dictionary<string, string>
                {
                    [button.inputId ?? input] = signal.Item2
                });
        }, ObserverFlags.None);
        await bus.AddMatchAsync(match("NotificationClosed"), static (message, _) => message.GetBodyReader().ReadUInt32(), (error, id, _, _) =>
        {
            if (error is not null)
                return;
            lock (gate)
            {
                if (!shown.Remove(id, out AppNotification notification))
                    return;
                string key = notification.Group + '\u001F' + notification.Tag;
                // The tag entry is dropped only while it still points at this id, so closing an
                // older notification does not unlink its newer replacement.
                if (tagged.TryGetValue(key, out uint shownId) && shownId == id)
                    tagged.Remove(key);
            }
        }, ObserverFlags.None);
    }

    AppNotification notification(uint id)
    {
        lock (gate)
            return shown.GetValueOrDefault(id);
    }

    /// <summary>
    /// Argument joins pairs in dictionary enumeration order, so {"action":"open","id":"7"} gives
    /// "action=open;id=7"; a missing user input becomes an empty dictionary.
    /// </summary>
    internal void invoke(IDictionary<string, string> arguments, IDictionary<string, string> userInput = null) => NotificationInvoked?.Invoke(this, new AppNotificationActivatedEventArgs
    {
        Argument = string.Join(';', arguments.Select(static (pair) => pair.Key + '=' + pair.Value)),
        Arguments = arguments,
        UserInput = userInput ?? new Dictionary<string, string>()
    });

    /// <summary>
    /// Matches signals from the Notifications interface at its object path, filtered by signal
    /// name.
    /// </summary>
    internal static MatchRule match(string member) => new()
    {
        Type = MessageType.Signal,
        Interface = service,
        Path = path,
        Member = member
    };
}

public sealed class AppNotificationActivatedEventArgs
{
    public string Argument { get; init; } = "";
    public IDictionary<string, string> Arguments { get; init; } = new Dictionary<string, string>();
    public IDictionary<string, string> UserInput { get; init; } = new Dictionary<string, string>();
}
