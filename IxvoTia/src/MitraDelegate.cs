/*
 * Application delegate for a single-instance desktop app. `main` registers the process under
 * `instanceKey`; a later launch forwards its activation to the first instance and exits, while the
 * first instance routes notification activations to `didReceive` and brings the window forward for
 * other activations, opening any `mitra` link they carry. `launched` sets up window geometry,
 * services, notification and protocol registration, and turns minimize and restore transitions
 * into `handleEnterBackground` and `handleEnterForeground`. Work that arrives before
 * `markAppReady` is held: links are stored in the pending fields until `processPendingShortcut`,
 * and notification handling awaits `waitForAppReady`. All state is static, and most handlers are
 * dispatched onto the main queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Windowing;
using Acheron;
using IxvoTia;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.AppNotifications;
using Windows.ApplicationModel.Activation;
using Windows.UI.StartScreen;
using Uri = System.Uri;

namespace IxvoTia;

public class MitraDelegate : AEApplication
{
    /// <summary>
    /// Serves as the window title, the single-instance key, the protocol registration name, and the
    /// fallback jump list label.
    /// </summary>
    const string instanceKey = "Mitra";

    /// <summary>
    /// Restores the saved frame when it fits the work area, otherwise centers a default frame, and
    /// afterwards saves the frame whenever the window moves or resizes.
    /// </summary>
    private static void configureWindowFrame(AppWindow appWindow)
    {
        // Scales below 1 are treated as 1, so the logical sizes below are never shrunk.
        var rasterScale = Math.Max(1, Screen.rasterScale);
        // The saved value has the form "x,y,width,height", as written by the Changed handler
        // below.
        var savedFrame = UserDefaults.standard.@string("windowFrame")?.Split(',').Select(int.Parse).ToArray();
        // A frame is rebuilt only when exactly four numbers were stored; any other count gives
        // null and leads to the default frame.
        var savedPosition = savedFrame is [var x, var y, var _, var _] ? new Windows.Graphics.RectInt32(x, y, savedFrame[2], savedFrame[3]) : (Windows.Graphics.RectInt32?)null;
        // When no work area is reported, a 1440 by 900 logical area at the origin is assumed.
        var workArea = X11.workArea ?? (0, 0, (int)(1440 * rasterScale), (int)(900 * rasterScale));

        if (appWindow.Presenter is OverlappedPresenter presenter)
        {
            // The minimum size is capped at the work area, so the window can always fit on a small
            // screen.
            presenter.PreferredMinimumWidth = Math.Min((int)(860 * rasterScale), workArea.width);
            presenter.PreferredMinimumHeight = Math.Min((int)(640 * rasterScale), workArea.height);
        }

        Windows.Graphics.RectInt32 frame;
        // The saved frame is used only if every edge lies inside the work area. For example, with
        // a 1920 by 1080 area, a saved frame at 1000,500 of 1280 by 860 ends at x 2280 and is
        // discarded.
        if (savedPosition is { } saved && saved.X >= workArea.x && saved.Y >= workArea.y && saved.X + saved.Width <= workArea.x + workArea.width && saved.Y + saved.Height <= workArea.y + workArea.height)
        {
            frame = saved;
        }
        else
        {
            // The default frame is 1280 by 860 scaled, with at least 32 scaled pixels to spare. At
            // scale 1 on a 1366 by 768 area, the size is 1280 by 736, placed at 43,16.
            var width = Math.Min((int)(1280 * rasterScale), workArea.width - (int)(32 * rasterScale));
            var height = Math.Min((int)(860 * rasterScale), workArea.height - (int)(32 * rasterScale));
            frame = new Windows.Graphics.RectInt32 { X = workArea.x + (workArea.width - width) / 2, Y = workArea.y + (workArea.height - height) / 2, Width = width, Height = height };
        }

        appWindow.Resize(new() { Width = frame.Width, Height = frame.Height });
        appWindow.Move(new() { X = frame.X, Y = frame.Y });
        appWindow.Changed += (sender, change) =>
        {
            // Geometry is saved only for a real move or resize while an overlapped window is
            // restored, so maximized and minimized bounds never replace the remembered frame.
            if (!(change.DidPositionChange || change.DidSizeChange) ||
                sender.Presenter is OverlappedPresenter p && p.State != OverlappedPresenterState.Restored)
            {
                return;
            }
            UserDefaults.standard.@set($"{sender.Position.X},{sender.Position.Y},{sender.Size.Width},{sender.Size.Height}", "windowFrame");
        };
    }

    protected override void launched(AEWindow window)
    {
        Log.print("[ Mitra ] ===========================================================================");

        // Startup order matters here: the window frame, theme resolver and account provider are
        // set before the services below launch and register.
        MacModalAffordance.install();
        this.window.Title = instanceKey;
        configureWindowFrame(this.window.AppWindow);

        DynamicColor.resolve = Theme.resolve;

        VaultCrypto.accountId = () => Firebase.userId ?? "";

        Daltalia.launch();

        // Invocations are marshalled to the main queue, and the handler is attached before
        // Register is called.
        AppNotificationManager.Default.NotificationInvoked += (_, args) => DispatchQueue.main.async(() => didReceive(args));
        AppNotificationManager.Default.Register();
        Daltalia.registerCallKit();
        AppsFlyer.start();
        Facebook.configure();
        registerURLScheme();

        ApplicationLifecycle.observe(this.window);

        Daltalia.createWindowIfNeeded(window);
        AppearanceController.restoreDockIcon();

        this.window.Activated += (_, args) => { if (args.isActive) { handleBecomeActive(); }};

        // Tracks the last minimized state, so moves and resizes that keep the state raise nothing;
        // only real transitions call the background or foreground handlers.
        var minimized = false;
        this.window.AppWindow.Changed += (sender, _) =>
        {
            var isMinimized = sender.Presenter is OverlappedPresenter p && p.State == OverlappedPresenterState.Minimized;

            if (isMinimized == minimized)
            {
                return;
            }

            minimized = isMinimized;

            if (isMinimized)
            {
                handleEnterBackground();
            }
            else
            {
                handleEnterForeground();
            }
        };

        // These are the arguments for this cold launch; redirected activations from later launches
        // arrive through the `Activated` handler set in `main` instead.
        var activationArguments = Microsoft.Windows.AppLifecycle.AppInstance.GetCurrent().GetActivatedEventArgs();

        if (activationLink(activationArguments) is { } link)
        {
            open(link);
        }

        // `didReceive` waits for `markAppReady` itself, so a notification that launched the app is
        // handled once startup completes.
        if (activationArguments is { Kind: ExtendedActivationKind.AppNotification, Data: AppNotificationActivatedEventArgs notificationArgs })
        {
            didReceive(notificationArgs);
        }
    }

    static Uri? activationLink(Microsoft.Windows.AppLifecycle.AppActivationArguments? arguments) => arguments switch
    {
        { Kind: ExtendedActivationKind.Protocol, Data: IProtocolActivatedEventArgs protocolArgs } => protocolArgs.Uri,
        { Kind: ExtendedActivationKind.Launch, Data: ILaunchActivatedEventArgs launchArgs } => (from part in (launchArgs.Arguments ?? "").Split(' ', System.StringSplitOptions.RemoveEmptyEntries) let url = part.Trim('"') where url.StartsWith("mitra://", System.StringComparison.OrdinalIgnoreCase) select Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : null).FirstOrDefault(),
        _ => null,
    };

    public static void main()
    {
        initializeCOM();

        // The first process to register the key owns it; any later process redirects to it.
        var key = AppInstance.FindOrRegisterForKey(instanceKey);

        if (!key.IsCurrent)
        {
            var arguments = AppInstance.GetCurrent().GetActivatedEventArgs();
            // The redirect runs on a pool task and is waited on, and this process returns without
            // ever starting the app.
            Task.Run(() => key.RedirectActivationToAsync(arguments).AsTask().Wait()).Wait();

            return;
        }

        key.Activated += (_, arguments) => DispatchQueue.main.async(() =>
        {
            // Notification activations go only to `didReceive`, which brings the window forward
            // itself unless the notification was a reply.
            if (arguments != null && arguments.Kind == ExtendedActivationKind.AppNotification && arguments.Data is AppNotificationActivatedEventArgs notificationArgs)
            {
                didReceive(notificationArgs);

                return;
            }

            bringToFront();

            if (activationLink(arguments) is { } link)
            {
                open(link);
            }
        });

        run(() => new MitraDelegate());
    }

    static void bringToFront()
    {
        if (Daltalia.window?.native is { } native) { X11.activate(native); }
        Daltalia.window?.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Skipped for packaged installs or when the executable path is unknown. Otherwise the `mitra`
    /// scheme is bound to this executable, with icon index 0.
    /// </summary>
    static void registerURLScheme()
    {
        var executablePath = Environment.ProcessPath ?? "";

        if (Acheron.AcheronApp.packaged || executablePath.Length == 0)
        {
            return;
        }

        ActivationRegistrationManager.RegisterForProtocolActivation("mitra", executablePath + ",0", instanceKey, executablePath);
    }

    public static void open(Uri url)
    {
        // Authentication callbacks are offered first; once one is handled, no further routing
        // happens.
        if (WebAuthenticationSession.handle(url))
        {
            return;
        }

        // Only `mitra` and schemes beginning with `mitra-real-estate` pass. The host then picks
        // the action, and unknown hosts are ignored.
        if (url.Scheme != "mitra" && !url.Scheme.StartsWith("mitra-real-estate"))
        {
            return;
        }

        switch (url.Host)
        {
            case "emailverified":
                Observers.user.refreshUser(() => {});
                break;
            case "audiocall" or "newchat" or "dictate" or "chat" or "annotest":
                var type = "com.misaren.mitra." + url.Host;
                // Takes the first `assistant` query pair and unescapes it, so `?assistant=a%20b`
                // gives "a b". Without that pair the value is null.
                var assistantId = url.Query.TrimStart('?').Split('&').Select(pair => pair.Split('=', 2)).FirstOrDefault(pair => pair.Length == 2 && pair[0] == "assistant") is {} assistantParam ? Uri.UnescapeDataString(assistantParam[1]) : null;
                if (appReady)
                {
                    handleShortcut(type, assistantId);
                }
                else
                {
                    // Before the app is ready, only the latest shortcut is kept; a newer link
                    // overwrites an earlier pending one.
                    pendingShortcutType = type;
                    pendingShortcutAssistantId = assistantId;
                }
                break;
        }
    }

    public static string? pendingShortcutType;
    public static string? pendingShortcutAssistantId;
    /// <summary>
    /// Read and cleared only by the message shortcut, so the message is sent at most once.
    /// </summary>
    public static string? pendingMessage;

    public static void handleShortcut(string type, string? assistantId)
    {
        // Navigation happens only for an existing assistant that is neither deleted nor archived,
        // while the shortcut itself runs in every case.
        if (assistantId is {} id && Observers.assistants.assistant(id) is { deleted: false, archived: false } assistant)
        {
            navigateToAssistant(assistant.id);
        }

        handleShortcut(type);
    }

    public static bool appReady { get; private set; }

    public static void handleShortcut(string type)
    {
        // Does nothing until the shell and its chat view controller exist.
        if (Daltalia.rootShell is not { chatViewController: { } chatViewController } rootShell)
        {
            return;
        }

        rootShell.activate(ShellSection.chat);

        switch (type)
        {
            case "com.misaren.mitra.chat":
                chatViewController.programmaticallyInvoke();
                break;

            case "com.misaren.mitra.newchat":
                chatViewController.controller.onNewChatTapped();
                break;

            case "com.misaren.mitra.dictate":
                chatViewController.controller.onRecordTapped();
                break;

            case "com.misaren.mitra.audiocall":
                chatViewController.controller.onAudioCallTapped();
                break;

            // `open` never produces this type, so it runs only when a caller passes it explicitly.
            case "com.misaren.mitra.message":
                if (pendingMessage is { } message)
                {
                    pendingMessage = null;
                    var chatController = chatViewController.controller;
                    chatController.inputMessage = message;
                    chatController.sendMessage(Daltalia.currentAssistantId);
                }
                break;
        }
    }

    /// <summary>
    /// Holds the callers of `waitForAppReady` that are waiting for `markAppReady`.
    /// </summary>
    static readonly List<TaskCompletionSource> readyContinuations = [];

    public static Task waitForAppReady()
    {
        if (appReady)
        {
            return Task.CompletedTask;
        }

        var tcs = new TaskCompletionSource();
        readyContinuations.Add(tcs);

        return tcs.Task;
    }

    static async void didReceive(AppNotificationActivatedEventArgs args)
    {
        // Waits here, so notifications that arrive during startup are handled only after
        // `markAppReady`.
        await waitForAppReady();

        var assistantId = MitraDelegate.assistantId(args.Arguments);
        var action = args.Arguments.TryGetValue(NotificationsObserver.actionArgument, out var act) ? act : null;

        // A reply needs both the reply action and a valid assistant id. A blank or missing reply
        // text does nothing, and a failed send is logged and reported through the notification.
        if (action == NotificationsObserver.replyAction && assistantId is not null)
        {
            string? reply = args.UserInput.TryGetValue(NotificationsObserver.replyInput, out var r) ? r.Trim() : null;

            if (!string.IsNullOrEmpty(reply))
            {
                try
                {
                    await Observers.messageSending.sendFromNotification(reply, assistantId);
                    NotificationsObserver.remove(assistantId);
                }
                catch (Exception error)
                {
                    Log.print($"MitraDelegate: notification reply failed: {error.Message}");
                    NotificationsObserver.replyFailed(assistantId, "Mitra couldn't send your message. Please try again.".localized);
                }
            }
        }
        else
        {
            // Any other activation brings the window forward, opens the assistant when one is
            // given, and polls for new data.
            bringToFront();

            if (assistantId is not null)
            {
                navigateToAssistant(assistantId);
            }

            Daltalia.deltaPoller.poll();
        }
    }

    /// <summary>
    /// Only values that parse as a GUID are accepted, and they are returned in the default
    /// hyphenated form of `Guid.ToString()`.
    /// </summary>
    private static string? assistantId(IDictionary<string, string> payload) => payload.TryGetValue(NotificationsObserver.assistantIdArgument, out var raw) && Guid.TryParse(raw, out var assistantId) ? assistantId.ToString() : null;

    public static void markAppReady()
    {
        appReady = true;
        // Clearing the signature makes the first emission after readiness always publish the jump
        // list, and disposing the previous subscription stops repeated calls from stacking up.
        jumpListSignature = null;
        jumpListAssistants?.Dispose();
        jumpListAssistants = Observers.assistants.assistantsFlow.subscribe(assistants =>
        {
            // The signature joins the id and name of each active assistant, so the jump list is
            // rebuilt only when those, or their order, change.
            var signature = string.Join("\n", assistants.Where(candidate => !candidate.deleted && !candidate.archived).Select(assistant => assistant.id + " " + assistant.name));
            if (signature == jumpListSignature) { return; }
            jumpListSignature = signature;
            publishJumpList();
        });
        VaultKeyring.refresh();

        // The list is copied and cleared before the tasks complete, so work that resumes from them
        // cannot change the list during the loop.
        var continuations = readyContinuations.ToList();
        readyContinuations.Clear();

        foreach (var tcs in continuations)
        {
            tcs.SetResult();
        }
    }

    public static void markAppNotReady()
    {
        // Only the flag is reset; the jump list subscription and any pending shortcut stay as they
        // are.
        appReady = false;
    }

    public static void processPendingShortcut()
    {
        if (pendingShortcutType is not { } type) { return; }
        var assistantId = pendingShortcutAssistantId;
        // The pending fields are cleared before the shortcut runs, so a shortcut that leads back
        // here runs only once.
        pendingShortcutType = null;
        pendingShortcutAssistantId = null;
        handleShortcut(type, assistantId);
    }

    static IDisposable? jumpListAssistants;
    static string? jumpListSignature;

    static void navigateToAssistant(string assistantId)
    {
        if (Daltalia.rootShell is not { chatViewController: { } chatViewController } rootShell)
        {
            return;
        }

        // Switches to the chat section and sets the current assistant before updating the chat
        // space and header, and then marks the assistant as read.
        rootShell.activate(ShellSection.chat);
        chatViewController.slide(false);
        Daltalia.currentAssistantId = assistantId;
        chatViewController.chatSpace.apply([ChatCommand.setAssistant(assistantId)]);
        chatViewController.refreshAssistantHeader();
        chatViewController.hideWelcomeState();
        Observers.assistants.markAsRead(assistantId, postState: true);
    }

    public static async void publishJumpList()
    {
        try
        {
            if (!JumpList.IsSupported())
            {
                return;
            }

            var list = await JumpList.LoadCurrentAsync();
            list.SystemGroupKind = JumpListSystemGroupKind.None;
            list.Items.Clear();

            foreach (var assistant in Observers.assistants.assistants.Where(candidate => !candidate.deleted && !candidate.archived))
            {
                // Blank names fall back to the localized instance key.
                var name = assistant.name.Trim().Length > 0 ? assistant.name : instanceKey.localized;

                list.Items.Add(jumpListItem($"mitra://audiocall?assistant={assistant.id}", "Call %@".format(new object[] { name })));
                list.Items.Add(jumpListItem($"mitra://chat?assistant={assistant.id}", "Message %@".format(new object[] { name })));
                list.Items.Add(jumpListItem($"mitra://dictate?assistant={assistant.id}", "Start Dictation with %@".format(new object[] { name })));
            }

            await list.SaveAsync();
        }
        catch (Exception error)
        {
            Log.print("MitraDelegate: jump list not published: " + error.Message);
        }
    }

    static JumpListItem jumpListItem(string link, string title)
    {
        var item = JumpListItem.CreateWithArguments(link, title);
        item.GroupName = "Assistants".localized;
        return item;
    }

    public static void handleEnterBackground()
    {
        // Marks the current assistant as read only when the app is ready and the chat is on
        // screen.
        if (appReady && Daltalia.rootShell?.isChatVisible == true && Daltalia.currentAssistantId is { } id)
        {
            Observers.assistants.markAsRead(id);
        }
    }

    public static void handleEnterForeground()
    {
        if (!appReady)
        {
            return;
        }

        publishJumpList();
        DesktopBrowsingRelay.shared.refresh();

        if (DaltaliaAPI.initialDataLoadFailed)
        {
            DaltaliaAPI.resetInitialDataLoadFailed();
            Observers.initialLoad(() => {});
        }

        // Chat visibility and the assistant are captured before the wake. The callback marks the
        // assistant as read again only if the same assistant is still shown.
        var chatWasVisible = Daltalia.rootShell?.isChatVisible == true;
        var currentAssistantId = Daltalia.currentAssistantId;

        if (chatWasVisible && currentAssistantId is not null)
        {
            Observers.assistants.markAsRead(currentAssistantId);
        }

        Daltalia.deltaPoller.wake(() => DispatchQueue.main.async(() =>
        {
            if (chatWasVisible && Daltalia.rootShell?.isChatVisible == true && currentAssistantId is not null && Daltalia.currentAssistantId == currentAssistantId)
            {
                Observers.assistants.markAsRead(currentAssistantId);
            }
        }));
        Observers.location.syncBackgroundCachePolicy();
        Observers.location.refreshCacheIfNeeded(LocationObserver.CacheRefreshReason.appBecameActive);
        ContactsObserver.loadContactThumbnailsFromDevice();
        Observers.audio.ensureIdleSession();
    }

    public static void handleBecomeActive()
    {
        // Ignored until the app is ready, like the foreground handler.
        if (!appReady)
        {
            return;
        }

        VaultKeyring.refresh();
        Daltalia.rootShell?.chatViewController?.markVisibleMessagesAsRead();
        Observers.location.syncBackgroundCachePolicy();
        Observers.location.refreshCacheIfNeeded(LocationObserver.CacheRefreshReason.appBecameActive);
        retryDeferredTodos();
    }

    internal static async void retryDeferredTodos()
    {
        await Observers.todos.retryDeferred();
    }
}
