/*
 * Tracks whether banners may be shown and posts a Windows app notification with an inline reply
 * box for new assistant messages. The status combines the Windows setting with the user's
 * preference. It is rechecked when the object is built and each time the app becomes active, and a
 * change to enabled resyncs permissions with the API. announce keeps only messages created since
 * this observer started that were not announced before and are not already on screen. Banners are
 * tagged by assistant id so remove can clear them, and each reply button carries the assistant id
 * and the reply action as arguments.
 */
using System;
using System.Collections.Generic;
using Acheron;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;

namespace IxvoTia;

/**
 * Posts Windows banner notifications for new assistant messages, each with
 * an inline reply box.
 */
public class NotificationsObserver
{
    /// <summary>
    /// Starts as unknown until the block queued by checkStatus runs.
    /// </summary>
    public readonly Published<Status> statusFlow = new(Status.unknown);
    public const string assistantIdArgument = "assistant_id";
    public const string actionArgument = "action";
    public const string replyAction = "reply";
    /// <summary>
    /// Used both as the text box id and as the input id that the Send button submits.
    /// </summary>
    public const string replyInput = "reply";
    /// <summary>
    /// Also serves as the role filter in announce and as the notification group that remove
    /// matches.
    /// </summary>
    const string group = "assistant";
    readonly Scope scope = new();
    /// <summary>
    /// Messages created before this moment are never announced, so history loaded later does not
    /// produce banners.
    /// </summary>
    readonly Date sessionStart = new();
    /// <summary>
    /// Ids already handled this session; Add returning false skips duplicates.
    /// </summary>
    readonly HashSet<string> announced = [];

    public Status status
    {
        get => statusFlow.value;
        set => statusFlow.value = value;
    }

    /** Whether Windows currently authorizes Daltalia to show banners. */
    public static bool osAuthorized
    {
        get
        {
            // Any exception from the notification API counts as not authorized.
            try
            {
                return AppNotificationManager.IsSupported() &&
                       AppNotificationManager.Default.Setting == AppNotificationSetting.Enabled;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /**
     * False when unsupported or blocked by group policy or manifest; then the
     * in-app toggle should stay hidden.
     */
    public static bool canBeTurnedOn
    {
        get
        {
            try
            {
                // True also when the app or the user turned banners off, since the user can turn
                // them back on. Any other setting value gives false.
                return AppNotificationManager.IsSupported()
                       && AppNotificationManager.Default.Setting is AppNotificationSetting.Enabled or AppNotificationSetting.DisabledForApplication or AppNotificationSetting.DisabledForUser;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public NotificationsObserver()
    {
        checkStatus();

        // The subscription belongs to scope, and teardown cancels it.
        NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive)
            .sink(scope, _ => onForeground());
    }

    public void teardown()
    {
        scope.cancel();
    }

    void onForeground()
    {
        checkStatus();
    }

    public void checkStatus()
    {
        // Runs on the main queue. status is written only when it changes, and syncPermissions runs
        // only on a change to enabled, so repeated foregrounding while enabled makes no API call.
        DispatchQueue.main.@async(() => {
            var next = osAuthorized && Observers.userDefaults.notificationsEnabled
                ? Status.enabled
                : Status.disabled;

            if (status == next)
                return;

            status = next;
            if (next == Status.enabled)
                DaltaliaAPI.syncPermissions();
        });
    }

    /** Sets the user preference. Turning banners back on may need Windows approval. */
    public void toggle(bool on)
    {
        // Turning off always syncs. Turning on stores the preference; if Windows blocks banners,
        // this opens the settings and leaves status alone, and a later foreground check picks up
        // the change.
        if (!on)
        {
            Observers.userDefaults.notificationsEnabled = false;
            status = Status.disabled;
            DaltaliaAPI.syncPermissions();
            return;
        }

        Observers.userDefaults.notificationsEnabled = true;

        if (osAuthorized) {
            status = Status.enabled;
            DaltaliaAPI.syncPermissions();
        }
        else
            openSettings();
    }

    void openSettings()
    {
        ApplicationDaltalia.openAppSettings(AppSettingsTarget.notifications);
    }

    /** Posts a banner for each assistant message not seen before. */
    public void announce(List<Message> messages)
    {
        if (status != Status.enabled)
            return;

        foreach (var message in messages)
        {
            if (message.role != group || !message.showsInPreview)
                continue;
            if (message.raw.createdAt < sessionStart)
                continue;
            if (!announced.Add(message.raw.id))
                continue;

            var assistantId = message.raw.assistantId;
            // The id is already in announced here, so a message skipped because its chat is open
            // is never posted later.
            if (ApplicationLifecycle.applicationState == ApplicationState.active
                && (Daltalia.rootShell?.isChatVisible ?? false)
                && Daltalia.currentAssistantId == assistantId)
                continue;

            var body = MessageTextProcessor.plainText(Message.stripMediaMarkdown(message.message));
            if (body.Length == 0)
                continue;

            post(assistantId, body);
        }
    }

    static void post(string assistantId, string body)
    {
        var assistant = Observers.assistants.assistant(assistantId);
        // Falls back to the localized app name when the assistant is missing or its name is blank.
        var title = assistant?.name is { } name && name.Trim().Length > 0
            ? name : StringAcheron.localized("Daltalia");

        var notification = new AppNotificationBuilder()
            .AddArgument(assistantIdArgument, assistantId)
            .AddText(title)
            .AddText(body)
            .AddTextBox(
                replyInput,
                StringAcheron.localized("Message"),
                ""
            )
            .AddButton(new AppNotificationButton(StringAcheron.localized("Send"))
                .AddArgument(actionArgument, replyAction)
                .AddArgument(assistantIdArgument, assistantId)
                .SetInputId(replyInput))
            .BuildNotification();
        // One tag per assistant in the shared group is what RemoveByTagAndGroupAsync matches in
        // remove.
        notification.Tag = assistantId;
        notification.Group = group;

        try
        {
            AppNotificationManager.Default.Show(notification);
        }
        catch (Exception error)
        {
            Log.print("NotificationsObserver: not shown: " + error.Message);
        }
    }

    /// <summary>
    /// async void, so callers can't await it, and any failure is swallowed.
    /// </summary>
    public static async void remove(string assistantId)
    {
        try
        {
            await AppNotificationManager.Default.RemoveByTagAndGroupAsync(assistantId, group);
        }
        catch (Exception)
        {
        }
    }

    /** Shows a localized failure reason for an inline reply. */
    public static void replyFailed(string assistantId, string reason)
    {
        // Reuses post, so the reason shows as the banner body with a new reply box, and it is
        // shown even when status is not enabled.
        post(assistantId, reason);
    }

    public enum Status
    {
        enabled,
        disabled,
        unknown
    }
}
