/*
 * Drives the full-screen live call screen: it finds which call to show, keeps the header avatars,
 * title, duration, transcript and call controls in step with that call, and closes the screen when
 * the call ends. In the VoIP context the call is found from the own call sid and the active call
 * list, and both are followed as flows; in the Modal context a given call is followed through its
 * per-id publisher. Both paths store the newest snapshot in this.call and then refresh the header,
 * transcript, controller state and controls, and tearDownLiveCall is their shared exit, which
 * cleans up and dismisses after a delay. viewDidLoad builds the views and starts these paths,
 * viewDidLayoutSubviews positions everything and adjusts the transcript insets, and teardown stops
 * the timer, audio monitoring and the energy saver handler. The media and document pickers pass at
 * most five chosen files per pick to the LiveCallController.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acheron;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System.Power;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia;

public class LiveCallViewController : AEViewController
{
    /// <summary>
    /// The constructor replaces this default, and the rest of the class branches on it (Voip versus
    /// Modal) in viewDidLoad, isConnecting, viewWillAppear and resolveLiveAssistant.
    /// </summary>
    public LiveCallContext context = LiveCallContext.voip;

    // Embedding screens use this hook to tear the call view down themselves.
    public Action? onEmbeddedDismiss;

    /// <summary>
    /// Chooses among exits in order: the embedding hook when one is set and nothing sits on top,
    /// then a base dismiss when something is presented on top, then a dismiss requested from the
    /// presenter's presenter, and finally a plain base dismiss. tearDownLiveCall calls this with
    /// animated set to true.
    /// </summary>
    public void dismiss(bool animated = true, Action? completion = null)
    {
        // Embedded and nothing presented on top: hand dismissal to the embedding screen.
        if (base.presentedViewController == null && onEmbeddedDismiss != null)
        {
            onEmbeddedDismiss();
            // The hook takes no completion, so the completion runs synchronously right after it.
            completion?.Invoke();
            return;
        }
        // Something is presented on top of this view: dismiss that first.
        if (base.presentedViewController != null)
        {
            base.dismiss(animated, completion);
            return;
        }
        // Otherwise close the whole presented stack this view sits in.
        Acheron.AEViewController? presentingParent = this.presentingViewController?.presentingViewController;
        // presentingParent is the controller that presented this view's presenter. The dismiss is
        // asked of it so that both levels close together, and without such a grandparent the code
        // falls back to a normal dismiss.
        if (presentingParent != null)
        {
            presentingParent.dismiss(animated, completion);
            return;
        }
        base.dismiss(animated, completion);
    }

    public readonly AEButton backButton = AEButtonMitra.mitraSystem();
    /// <summary>
    /// Created in viewDidLoad, because the chosen video depends on the theme. Code that touches it
    /// before the view loads finds it unset, which is why ensureWaveAnimationRunning checks
    /// isViewLoaded first.
    /// </summary>
    public VideoView waveView;

    public readonly ImageView daltaliaAvatarView = new ImageView() { contentMode = ImageView.ContentMode.scaleAspectFill };

    // Each participant gets its own avatar, so avatars can morph into place individually
    // as people join (see animateHeaderAvatarTransition).
    public readonly ImageView contactAvatarView = new ImageView() { contentMode = ImageView.ContentMode.scaleAspectFill };
    /// <summary>
    /// Ordered pairs of participant key and avatar view. The order gives left-to-right header
    /// placement, and the key lets rebuildParticipantAvatars reuse the same view for the same
    /// participant across updates.
    /// </summary>
    readonly List<(string key, ImageView view)> participantAvatarEntries = new List<(string key, ImageView view)>();

    /// <summary>
    /// Builds a fresh list on every read, so a caller that reads it before clearing
    /// participantAvatarEntries keeps the old views for the removal animation.
    /// </summary>
    List<ImageView> participantAvatarViews => participantAvatarEntries.Select(entry => entry.view).ToList();

    /// <summary>
    /// Stays false until the first header transition, which places avatars without animation; later
    /// changes animate.
    /// </summary>
    bool hasAnimatedHeaderAvatars;

    public readonly Label contactLabel = new Label();
    public readonly Label durationLabel = new Label();
    public readonly ConnectingStatusView connectingView = new ConnectingStatusView();

    // Rounded translucent wrapper behind the transcript.
    public readonly AEView transcriptContainerView = new AEView();

    public readonly AEView transcriptFadeWrapper = new AEView() { Background = null };
    public readonly LiveTranscriptTableView transcriptTableView = new LiveTranscriptTableView();
    public readonly LiveCallControlsView controlsView = new LiveCallControlsView();
    public readonly LiveCallController controller = new LiveCallController();
    readonly AETimer durationTimer = new AETimer();

    /// <summary>
    /// The call currently shown. The VoIP flow handler, loadCall and the full-load callback write
    /// it; duration, connecting state, title resolution and reconcileCallStatus read it.
    /// </summary>
    CallDelegate? call;

    public LiveCallViewController(LiveCallContext context)
    {
        this.context = context;
        this.modalPresentationStyle = ModalPresentationStyle.fullScreen;
    }

    private void subscribeToVoipCall()
    {
        // Resolves the call once, synchronously, from the full call list, so the header,
        // transcript and buttons are filled before either flow emits.
        string? sid = Observers.room.self_call_sid;

        if (!string.IsNullOrEmpty(sid))
        {
            Call? call = voipCall(sid, Observers.calls.calls);

            if (call != null)
            {
                this.call = call;
                updateHeaderUI(call);
                transcriptTableView.load(call);
                controlsView.setVoipButtons(call.raw.status);
            }
        }

        // handle captures latestSid and latestCalls, and whichever flow emits overwrites its own
        // variable, so each run pairs the newest sid with the newest list. The starting list here
        // is activeCalls, while the lookup above used calls.
        string? latestSid = sid;
        List<Call> latestCalls = Observers.calls.activeCalls;

        void handle()
        {
            // An empty sid means there is no own call to follow, so the update is ignored.
            if (latestSid == null || latestSid.Length == 0)
            {
                return;
            }

            Call? call = voipCall(latestSid, latestCalls);

            // The call is no longer in the active list. Teardown happens only when the last known
            // status was still live (pending, ringing, ongoing or analyzing); a call last seen in
            // any other status is left alone.
            if (call == null)
            {
                string? prevLowercasedStatus = this.call?.call_status?.ToLowerInvariant();

                if (prevLowercasedStatus is "pending" or "ringing" or "ongoing" or "analyzing")
                {
                    tearDownLiveCall(latestSid);
                }

                return;
            }

            // The previous snapshot's status is read before this.call is replaced, so the status
            // transition can be detected below.
            string? prevStatus = this.call?.call_status?.ToLowerInvariant();

            this.call = call;
            updateHeaderUI(call);
            transcriptTableView.load(call);
            updateDuration();
            string lowercasedStatus = call.raw.status?.ToLowerInvariant() ?? "";

            // Leave the end button alone while its own press/wind-down sequence is driving it.
            if (!(controlsView.endButton.isInFlight))
            {
                controlsView.setVoipButtons(call.raw.status);
            }

            // The first resolved call marks the user as joined and starts audio monitoring once;
            // later updates skip this step.
            if (!controller.isJoined)
            {
                controller.isJoined = true;
                controller.startAudioMonitoring();
            }

            // Controller state is synced before controlsView.updateState reads isMuted, isJoined
            // and isListening.
            controller.syncListeningState();
            controlsView.updateState(controller.isMuted, controller.isJoined, controller.isListening);
            controller.syncDynamicIsland();
            ensureWaveAnimationRunning();

            // Teardown fires only on a change from a live status to an ended one. Example:
            // previous ongoing and now analyzing gives true, but previous analyzing and now ended
            // gives false, because analyzing does not count as live here.
            bool wasActiveCall = prevStatus is "pending" or "ringing" or "ongoing";
            bool isNowEndedStatus = wasActiveCall && lowercasedStatus is "analyzing" or "ended" or "unavailable" or "busy" or "failed";
            if (isNowEndedStatus)
            {
                tearDownLiveCall(latestSid);
            }
        }

        // Follow both the active call list and the own call sid, re-resolving the call on each change.
        Observers.calls.activeCallsFlow.sink(scope, calls => { latestCalls = calls; handle(); });
        Observers.room.self_call_sidFlow.sink(scope, sid => { latestSid = sid; handle(); });

    }

    /// <summary>
    /// The Modal path shows the given call at once, then follows its updates by id, and for calls
    /// that are only list rows it also loads the full record.
    /// </summary>
    void loadCall(Call call)
    {
        this.call = call;
        updateCallUI(call);

        // dropFirst skips the first emission, because updateCallUI has just run for the same call.
        Observers.calls.publisher(call.raw.id).dropFirst().sink(scope, updatedCall =>
        {
            // A null emission leaves the last shown call in place.
            if (updatedCall == null)
            {
                return;
            }

            this.call = updatedCall;
            updateCallUI(updatedCall);

            string? status = updatedCall.raw.status?.ToLowerInvariant();
            if (status is "ended" or "unavailable" or "busy" or "failed")
            {
                // The provider call sid is used for cleanup, or an empty string when the call has
                // no provider.
                tearDownLiveCall(updatedCall.raw.body.provider?.callSid ?? "");
            }
        });

        // List rows carry only summary fields; load the full call once and show it if still current.
        string callId = call.raw.id;
        if (Observers.calls.isListRow(callId))
        {
            Observers.calls.loadFull(callId, full =>
            {
                // The result is dropped if the loaded record is still a list row, or if this.call
                // has moved to another call id while the load was running. This keeps an older
                // result from overwriting a newer call.
                if (full.isListRow || this.call?.call_id != callId)
                {
                    return;
                }

                this.call = full;
                updateCallUI(full);
            });
        }
    }

    /// <summary>
    /// Shared refresh for the Modal path: header and transcript first, then controller state from
    /// the raw record when the call is a Call, then controls, duration and wave. The syncs run
    /// before controlsView.updateState so the buttons read current flags.
    /// </summary>
    void updateCallUI(CallDelegate call)
    {
        updateHeaderUI(call);
        transcriptTableView.load(call);

        if ((call as Call)?.raw is { } raw)
        {
            controller.syncModalState(raw);
        }

        controller.syncListeningState();
        controller.syncDynamicIsland();

        // Stop listening once the call is no longer ongoing.
        if (call.call_status?.ToLowerInvariant() != "ongoing" && controller.isListening)
        {
            // The Dynamic Island activity ends, and LiveKit disconnects using the active call's
            // sid (empty when it has none), before isListening is cleared.
            Observers.dynamicIsland.endActivity(false);
            if (controller.activeCall is { } activeCall)
            {
                controller.disconnectFromLiveKit(activeCall.body.provider?.callSid ?? "", null);
            }
            controller.isListening = false;
        }

        controlsView.updateState(controller.isMuted, controller.isJoined, controller.isListening);

        // While the end button's own sequence is in flight, that sequence owns its state.
        if (!controlsView.endButton.isInFlight)
        {
            controlsView.setModalButtons(call.call_status);
        }

        updateDuration();
        ensureWaveAnimationRunning();
    }

    // Matches a call by its provider call sid first, then by providers id, then by the
    // active VoIP call id.
    private static Call? voipCall(string sid, List<Call> calls)
    {
        // Example: for sid S, a call whose provider callSid is S wins over one whose providersId
        // is S. The active VoIP id is consulted only when neither matches, and a null active id
        // gives null.
        if (calls.FirstOrDefault(call => call.raw.body.provider?.callSid == sid) is { } byCallSid) return byCallSid;

        if (calls.FirstOrDefault(call => call.raw.providersId == sid) is { } byProviders) return byProviders;

        string? activeId = Observers.voip.activeCallId;
        return activeId == null ? null : calls.FirstOrDefault(call => call.raw.id == activeId);
    }

    bool isWavePlaying => waveView.player.PlaybackSession.PlaybackState == Windows.Media.Playback.MediaPlaybackState.Playing;

    /// <summary>
    /// Starts the looping wave video only when the view is loaded and inside a XAML tree, energy
    /// saver has not frozen it, and it is not already playing. It runs after every call update, so
    /// in most calls one of the guards returns early.
    /// </summary>
    void ensureWaveAnimationRunning()
    {
        if (!isViewLoaded || view.XamlRoot == null)
        {
            return;
        }

        if (waveView.frozen)
        {
            return;
        }

        if (isWavePlaying) return;

        // Rewind before playing so the wave loop always starts from its beginning.
        waveView.player.PlaybackSession.Position = TimeSpan.Zero;
        waveView.resume();

        // One deferred retry in case the first play request didn't take.
        DispatchQueue.main.asyncAfter(0.25, () =>
        {
            // The guards are checked again because the view or the power state can change during
            // the delay.
            if (!isViewLoaded || view.XamlRoot == null) return;
            if (waveView.frozen || isWavePlaying) return;
            waveView.player.Play();
        });
    }

    void powerStateChanged()
    {
        // Energy saver on freezes the wave. Turning it off does not restart playback here; the
        // next ensureWaveAnimationRunning or viewWillAppear call does that.
        waveView.frozen = PowerManager.EnergySaverStatus == EnergySaverStatus.On;
    }

    /// <summary>
    /// Starts as true, so if no resign event was seen the transcript scrolls to the bottom when the
    /// app becomes active.
    /// </summary>
    bool wasAtBottomBeforeBackground = true;

    void appWillResignActive()
    {
        // Recorded on resign so that appDidBecomeActive knows whether to scroll back to the
        // bottom.
        wasAtBottomBeforeBackground = transcriptTableView.isAtBottom;
    }

    void appDidBecomeActive()
    {
        // The status check runs first, so an ended call begins teardown before the transcript is
        // reloaded and laid out.
        reconcileCallStatus();

        // Reload and force layout before scrolling, so that scrollToBottom works with the current
        // rows.
        transcriptTableView.reloadData();
        transcriptTableView.layoutIfNeeded();
        view.setNeedsLayout();
        view.layoutIfNeeded();

        if (wasAtBottomBeforeBackground)
        {
            transcriptTableView.scrollToBottom();
        }
    }

    // Status updates may have been missed while the app was in the background: look the call up
    // again and tear down if it has ended meanwhile.
    void reconcileCallStatus()
    {
        string? sid = Observers.room.self_call_sid;
        string? callId = this.call?.call_id;
        // Prefers a fresh lookup of the shown call by its id, and falls back to resolving from the
        // own sid when there is no shown call or the id is not found.
        Call? call = callId != null ? Observers.calls.call(callId) : null;
        call ??= string.IsNullOrEmpty(sid) ? null : voipCall(sid, Observers.calls.calls);
        string? status = call?.call_status?.ToLowerInvariant();
        // Only ended, unavailable, busy and failed close the screen here; analyzing, pending,
        // ongoing or a call that cannot be found leave it open.
        if (status is not ("ended" or "unavailable" or "busy" or "failed"))
        {
            return;
        }
        // Passes the own sid, which can be null or empty in the Modal context.
        tearDownLiveCall(sid);
    }

    /// Ends the live call: ends the Dynamic Island activity, cleans up the call, disables the
    /// controls and dismisses this screen shortly after.
    void tearDownLiveCall(string? callSid)
    {
        // Steps run in this order: the live activity ends, the room cleans up the call, the
        // controls are disabled and the connecting animation stops, and then an animated dismiss
        // is scheduled after the 1.0 delay so the final state stays visible briefly.
        Observers.dynamicIsland.endActivity(false);

        Observers.room.cleanupCall(callSid);

        controlsView.setButtonsEnabled(false);
        connectingView.stopAnimating();

        DispatchQueue.main.asyncAfter(1.0, () => { dismiss(true); });
    }

    public void updateVideoForAudioLevel(float level)
    {
    }

    void startDurationTimer()
    {
        // Runs updateDuration on each 1.0 tick, which keeps the label counting during an ongoing
        // call.
        durationTimer.configure(1.0, updateDuration);
        durationTimer.start();
    }

    // While a VoIP call hasn't started yet the connecting animation replaces the duration.
    bool isConnecting
    {
        get
        {
            // Modal calls never show the connecting animation.
            if (this.context is not LiveCallContext.Voip)
            {
                return false;
            }

            // In VoIP, having no resolved call yet counts as connecting.
            if (call == null)
            {
                return true;
            }

            string lowercasedStatus = call.call_status?.ToLowerInvariant() ?? "";
            // A start timestamp counts as started even when the status string has not caught up.
            bool callHasReachedStart = lowercasedStatus == "ongoing" || call.start_timestamp != null;
            if (callHasReachedStart)
            {
                return false;
            }
            // Other statuses without a start, such as failed or busy, return false, so
            // updateDuration shows --:-- instead of the animation.
            return lowercasedStatus is "" or "pending" or "ringing";
        }
    }

    /// <summary>
    /// Switches between the connecting animation and the duration label, then formats the elapsed
    /// time. Timestamps are divided by 1000 to compare with the current time in seconds since 1970,
    /// and once an end timestamp exists the value stops changing.
    /// </summary>
    void updateDuration()
    {
        if (isConnecting)
        {
            durationLabel.isHidden = true;
            connectingView.isHidden = false;
            connectingView.startAnimating();
            return;
        }

        connectingView.stopAnimating();
        connectingView.isHidden = true;
        durationLabel.isHidden = false;

        long? start_timestamp = call?.start_timestamp;
        if (start_timestamp == null)
        {
            durationLabel.text = "--:--";
            return;
        }

        long? end_timestamp = call?.end_timestamp;
        // The cast to long drops any fractional second.
        long elapsedSeconds = (long)(end_timestamp != null
            ? (end_timestamp.Value / 1000d) - (start_timestamp.Value / 1000d)
            : new Acheron.Date().timeIntervalSince1970 - (start_timestamp.Value / 1000d));
        // Example: start 1,000,000 and end 4,725,000 give 3725 seconds, so hours 1, minutes 2 and
        // seconds 5 produce 1:02:05. An elapsed time of 75 seconds produces 01:15, with no hour
        // field.
        long hours = elapsedSeconds / 3600;
        long minutes = (elapsedSeconds % 3600) / 60;
        long seconds = elapsedSeconds % 60;

        durationLabel.text = hours > 0
            ? StringAcheron.format("%d:%02d:%02d", hours, minutes, seconds)
            : StringAcheron.format("%02d:%02d", minutes, seconds);
    }

    // Native window handle the WinRT pickers need to be initialized with.
    static nint windowHandle
    {
        get
        {
            Acheron.AEWindow? mainWindow = Daltalia.window;
            // Returns zero when there is no main window, and the pickers are initialized with that
            // value.
            return mainWindow is null ? nint.Zero : WinRT.Interop.WindowNative.GetWindowHandle(mainWindow.window);
        }
    }

    public async void launchCamera()
    {
        Acheron.AEWindow? mainWindow = Daltalia.window;
        if (mainWindow is null)
        {
            return;
        }

        // The capture UI is tied to the main window's AppWindow id.
        Microsoft.Windows.Media.Capture.CameraCaptureUI captureUi =
            new(mainWindow.window.AppWindow.Id);
        StorageFile? file = await captureUi.CaptureFileAsync(
            Microsoft.Windows.Media.Capture.CameraCaptureUIMode.Photo);
        // A null file means no photo came back, as with a cancelled capture, and nothing is sent.
        if (file is not null)
        {
            controller.handleCameraImage(file);
        }
    }

    public async void launchPhotoLibrary()
    {
        FileOpenPicker picker = new()
        {
            SuggestedStartLocation = PickerLocationId.PicturesLibrary,
            ViewMode = PickerViewMode.Thumbnail
        };

        // Image types and common video containers. Later, the extension decides whether a file
        // goes the image route or is copied as a video.
        foreach (string ext in new[] { ".jpg", ".jpeg", ".png", ".heic", ".gif", ".webp", ".bmp",
                                        ".mp4", ".mov", ".m4v" })
        {
            picker.FileTypeFilter.Add(ext);
        }

        // WinRT pickers in a desktop app must be bound to a window handle before they are shown.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, LiveCallViewController.windowHandle);

        IReadOnlyList<StorageFile> picked = await picker.PickMultipleFilesAsync();
        // Only the first five picks are used. Here the extra picks are dropped without a warning,
        // whereas launchDocumentPicker shows an alert.
        List<StorageFile> files = picked.Take(5).ToList();
        if (files.Count == 0) return;

        // The total is announced first, and then each file reports back through
        // handlePhotoLibraryImage, handlePhotoLibraryVideo or markPhotoLibraryItemReceived.
        controller.handlePhotoLibraryImages(files.Count);

        foreach (StorageFile file in files)
        {
            // The extension is looked up without its leading dot, and any kind other than video is
            // handled as an image.
            AttachmentKind kind = AttachmentKindMitra.fromExtension(file.FileType.TrimStart('.'));

            if (kind != AttachmentKind.video)
            {
                controller.handlePhotoLibraryImage(file);
                continue;
            }

            // Copy videos into the app's own Documents folder first, so the attachment and its
            // thumbnail point at a stable local path.
            string relativePath = StringAcheron.uuid() + file.FileType;
            // A new uuid name with the original extension keeps copies apart, and relativePath is
            // also stored on the attachment.
            string destinationUrlString = Path.Combine(Acheron.AcheronApp.directory, "Documents", relativePath);

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destinationUrlString)!);
                File.Copy(file.Path, destinationUrlString, overwrite: true);
            }
            catch (Exception)
            {
                // A failed copy is still reported as received so the announced count can be
                // reached, and the loop continues with the next file.
                controller.markPhotoLibraryItemReceived();
                continue;
            }

            StorageFile stableFile = await StorageFile.GetFileFromPathAsync(destinationUrlString);
            // The thumbnail is taken from the copied file, not from the picked original.
            Acheron.Image frame = await LiveCallController.videoThumbnail(stableFile);
            ChatAttachment attachment = new(new Uri(destinationUrlString), ChatAttachment.AttachmentType.video,
                frame, relativePath);

            controller.handlePhotoLibraryVideo(attachment);
        }
    }

    public async void launchDocumentPicker()
    {
        FileOpenPicker picker = new();
        picker.FileTypeFilter.Add("*");

        WinRT.Interop.InitializeWithWindow.Initialize(picker, LiveCallViewController.windowHandle);

        IReadOnlyList<StorageFile> picked = await picker.PickMultipleFilesAsync();
        // Only the first five files are imported, but picked keeps the full selection so the check
        // below can warn about the overflow.
        List<StorageFile> files = picked.Take(5).ToList();
        if (files.Count == 0) return;

        if (picked.Count > 5)
        {
            new Acheron.Alert("Too Many Files".localized,
                "You can upload up to 5 files at a time. Only the first 5 will be uploaded.".localized, Acheron.Alert.Style.alert)
                .addAction("OK".localized)
                .present(this);
        }

        // isUploadingFiles is set before the more menu is rebuilt so the menu reflects the upload.
        // The completion clears the flag and rebuilds the menu again.
        controller.isUploadingFiles = true;
        controlsView.rebuildMoreMenu();

        controller.importAndSendDocuments(files, () =>
        {
            controller.isUploadingFiles = false;
            controlsView.rebuildMoreMenu();
        });
    }

    /// <summary>
    /// Sets up the lifecycle and avatar subscriptions, the energy saver handler, all subviews and
    /// their wiring, then starts the call path for the context. Subviews are added from back to
    /// front: wave, back button, avatars, labels, transcript, controls and connecting view.
    /// </summary>
    public override void viewDidLoad()
    {
        base.viewDidLoad();

        // Each subscription is tied to scope, so it lasts as long as this controller does.
        Acheron.NotificationCenter.publisher(ApplicationLifecycle.willResignActive).sink(scope, _ => appWillResignActive());
        Acheron.NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive).sink(scope, _ => appDidBecomeActive());
        Acheron.NotificationCenter.publisher(AssistantAvatar.avatarDidLoad).sink(scope, _ => onAssistantAvatarLoaded());

        // teardown removes this handler again.
        PowerManager.EnergySaverStatusChanged += onEnergySaverStatusChanged;

        view.backgroundColor = Theme.backMain;

        waveView = new VideoView(Theme.isDark ? "LiveWaveDark" : "LiveWaveLight");

        // The wave starts frozen when energy saver is already on at load time.
        waveView.frozen = PowerManager.EnergySaverStatus == EnergySaverStatus.On;

        // Full-bleed, below everything else, so the translucent containers above composite against it.
        view.addSubview(waveView);

        backButton.image = ImageDaltalia.daltalia(Screen.layoutIsRTL ? "chevron.navigation.right" : "chevron.navigation.left");
        // Mirror the chevron on left-to-right layouts so it points back.
        if (!Acheron.Screen.layoutIsRTL)
        {
            backButton.imageView.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
            backButton.imageView.RenderTransform = new Microsoft.UI.Xaml.Media.ScaleTransform { ScaleX = -1.0 };
        }
        backButton.tintColor = Theme.textBold;
        // Back goes to the embedding hook, then the navigation stack, then the presenter, using
        // the first one that exists.
        backButton.addAction(() =>
        {
            if (this.onEmbeddedDismiss is { } onEmbeddedDismiss)
            {
                onEmbeddedDismiss();
                return;
            }

            if (navigationController is { } navigation)
            {
                navigation.popViewController(true); return;
            }

            presentingViewController?.dismiss(true);
        });
        // The button is hidden unless the view is embedded; viewWillAppear shows it again inside a
        // navigation controller.
        backButton.isHidden = onEmbeddedDismiss == null;
        AutomationProperties.SetName(backButton, "Calls".localized);
        view.addSubview(backButton);

        // The assistant avatar gets its round corner here, and place recomputes the corner for
        // every avatar it positions.
        daltaliaAvatarView.cornerRadius = headerAvatarSize / 2;
        view.addSubview(daltaliaAvatarView);

        AutomationProperties.SetAutomationId(contactAvatarView, "live-call-contact-avatar");
        view.addSubview(contactAvatarView);
        AutomationProperties.SetAutomationId(contactLabel, "live-call-title");
        view.addSubview(contactLabel);

        durationLabel.text = "--:--";
        view.addSubview(durationLabel);

        transcriptContainerView.backgroundColor = Acheron.ColorAcheron.white.alpha(0.08);
        view.addSubview(transcriptContainerView);

        transcriptContainerView.addSubview(transcriptFadeWrapper);
        transcriptFadeWrapper.addSubview(transcriptTableView);

        // The controller and controls are wired before the switch below, because both call paths
        // use controller and controlsView.
        controller.vc = this;
        controller.context = context;

        controlsView.controller = controller;
        controlsView.context = context;
        view.addSubview(controlsView);

        connectingView.isHidden = true;
        view.addSubview(connectingView);

        switch (this.context)
        {
            case LiveCallContext.Voip:
                {
                    // Before any call is known, the title and assistant avatar come from
                    // resolveLiveAssistant's fallbacks, the contact avatar stays hidden, and the
                    // buttons start in their pending layout.
                    AssistantResolution? resolution = resolveLiveAssistant();
                    contactLabel.text = resolution?.displayName ?? "Daltalia";
                    refreshAssistantAvatar(resolution);
                    contactAvatarView.isHidden = true;
                    controlsView.setVoipButtons("pending");
                    subscribeToVoipCall();
                    break;
                }
            // Only a Modal context that carries a call is handled; other values leave the view
            // with no call path.
            case LiveCallContext.Modal { call: { } modalCall }:
                {
                    this.call = modalCall;
                    loadCall(modalCall);
                    break;
                }
        }

        // The timer starts for both contexts, and updateDuration also runs at once so the label or
        // connecting view is correct before the first tick.
        startDurationTimer();
        updateDuration();
    }

    void onEnergySaverStatusChanged(object? sender, object e)
    {
        // The energy saver event can arrive off the UI thread, so the update is queued on the main
        // queue before it touches waveView.
        DispatchQueue.main.async(powerStateChanged);
    }

    public override bool handleBack()
    {
        // Returns false while the button is hidden, so the back press is left to the caller.
        if (backButton.isHidden) return false;

        backButton.sendActions();
        return true;
    }

    public override void themeDidChange()
    {
        controlsView.colorSubviews();
        connectingView.colorSubviews();

        // Loads the wave video variant that matches the new theme.
        waveView.loadVideo(Theme.isDark ? "LiveWaveDark" : "LiveWaveLight");

        // Transcript rows bake theme colours in when attached, so reload them.
        transcriptTableView.reloadData();

        view.backgroundColor = Theme.backMain;
        backButton.tintColor = Theme.textBold;

        view.setNeedsLayout();
    }

    public override void viewWillAppear(bool animated)
    {
        base.viewWillAppear(animated);

        // Inside a navigation controller, the system bar is hidden and the custom back button is
        // shown instead.
        if (navigationController != null)
        {
            navigationController.setNavigationBarHidden(true, animated);

            backButton.isHidden = false;
        }

        // In VoIP with an active VoIP session, every appearance sets joined and calls
        // startAudioMonitoring, even when the user had already joined.
        if (context is LiveCallContext.Voip && Observers.voip.isActive)
        {
            controller.isJoined = true;
            controller.startAudioMonitoring();
        }

        controller.syncListeningState();
        controlsView.updateState(controller.isMuted, controller.isJoined, controller.isListening);
        controller.syncDynamicIsland();

        waveView.resume();

        // Restore the transcript's scroll position on every return to this screen.
        transcriptTableView.refreshScrollPosition();
    }

    // Last applied transcript geometry, so insets are only recomputed when it changes.
    Windows.Foundation.Size lastTranscriptFrameSize;
    /// <summary>
    /// A start value of -1 makes the first active layout count as a change for any non-negative
    /// reserve.
    /// </summary>
    double lastTranscriptBottomReserve = -1;

    /// <summary>
    /// Lays out from the top: wave, back button, avatars, title and duration. The controls and
    /// connecting view are placed from the bottom, and the transcript container fills the space in
    /// between. Transcript insets are then adjusted only while the app is active and only when the
    /// size or reserve has changed.
    /// </summary>
    public override void viewDidLayoutSubviews()
    {
        base.viewDidLayoutSubviews();

        // The pens are rebuilt on each layout so that scale and theme colours stay current.
        contactLabel.pen = new Pen(FontDaltalia.medium(24 * Units.S), Theme.textTitle, Acheron.Alignment.center);
        durationLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold, Acheron.Alignment.center);

        // The wave is pinned to the bottom, and its height is the larger of the view height and
        // width × 2622 / 1206, so it covers the view at either proportion.
        waveView.bottom(0, 0, view.width, Math.Max(view.height, view.width * 2622 / 1206));

        double topInset = safeAreaInsets.top;
        backButton.topLeft(Units.s(16), topInset + Units.s(12), Units.s(48), Units.s(48));

        // Avatars use the same frame helper as the transition animation, so a layout pass and an
        // animation end at the same frames.
        List<ImageView> visibleAvatars = visibleHeaderAvatarViews;
        List<Rect> avatarFrames = headerAvatarFrames(visibleAvatars.Count);
        for (int i = 0; i < visibleAvatars.Count; i++)
        {
            place(visibleAvatars[i], avatarFrames[i]);
        }
        // With no visible avatar, the bottom edge of the hidden assistant avatar is used as the
        // anchor.
        double contentTop = visibleAvatars.Count == 0 ? daltaliaAvatarView.bottomEdge : visibleAvatars.Max(avatar => avatar.bottomEdge);

        // Title and duration sit below the avatars.
        contactLabel.topLeft(Units.s(16), contentTop + Units.s(8), view.width - Units.s(32), Units.s(30));
        durationLabel.topLeft(Units.s(16), contactLabel.bottomEdge + Units.s(4), view.width - Units.s(32), Units.s(20));

        double bottomReserveY = safeAreaInsets.bottom + Units.s(12);
        // The controls sit bottomReserveY above the bottom edge, which keeps them out of the
        // bottom safe area.
        controlsView.bottom(0, -bottomReserveY, view.width, controlsView.requiredHeight);

        double statusHeight = new Pen(FontDaltalia.regular(18 * Units.S), null, Acheron.Alignment.natural).size("Ag").Height;
        // The connecting view is placed above the controls, leaving room for one text line of
        // statusHeight plus padding; statusHeight is measured by sizing the sample text Ag.
        connectingView.topLeft(Units.s(16),
            controlsView.topEdge - Units.s(16) - (statusHeight + Units.s(32)) + Units.s(4),
            view.width - Units.s(32), Units.s(20));

        double transcriptTop = durationLabel.bottomEdge + Units.s(12);
        // The container runs from below the duration to the bottom of the view and so extends
        // behind the controls; bottomReserve keeps rows from ending under them.
        transcriptContainerView.topLeft(0, transcriptTop, view.width, view.height - transcriptTop);
        transcriptContainerView.cornerRadius = Units.s(12);

        // Space the transcript keeps free at its bottom for the controls.
        transcriptTableView.bottomReserve = view.height - controlsView.topEdge + Units.s(16);

        transcriptFadeWrapper.topLeft(0, 0,
            transcriptContainerView.width,
            transcriptContainerView.height);

        // The table is Units.s(24) narrower than its wrapper.
        transcriptTableView.top(0, 0,
            transcriptFadeWrapper.width - Units.s(24),
            transcriptFadeWrapper.height);

        // Only adjust the transcript while the app is active.
        if (Acheron.ApplicationLifecycle.applicationState != Acheron.ApplicationState.active)
        {
            return;
        }

        Windows.Foundation.Size fadeFrameSize = new Windows.Foundation.Size(transcriptTableView.width, transcriptTableView.height);
        double bottomReserveForDirtyCheck = transcriptTableView.bottomReserve;
        // Only the table's size and the reserve are compared.
        bool transcriptFrameChanged = fadeFrameSize != lastTranscriptFrameSize
            || bottomReserveForDirtyCheck != lastTranscriptBottomReserve;
        lastTranscriptFrameSize = fadeFrameSize;
        lastTranscriptBottomReserve = bottomReserveForDirtyCheck;

        if (transcriptFrameChanged)
        {
            transcriptTableView.contentInsetBottom = bottomReserveForDirtyCheck;
            // For a non-empty transcript, the top inset pushes short content down so it sits just
            // above the reserve. Example, taking Units.s(n) as n: height 600, reserve 150 and rows
            // 200 give a top inset of 250, while rows 500 give the floor of 20.
            if (!transcriptTableView.isEmpty)
            {
                transcriptTableView.contentInsetTop = Math.Max(
                    Units.s(20),
                    fadeFrameSize.Height - bottomReserveForDirtyCheck - transcriptTableView.rowsHeight);
            }
        }

        // A pending scroll request clears its flag first so it runs only once, then reloads,
        // recomputes both insets from current values and scrolls.
        if (transcriptTableView.needsScrollToBottom)
        {
            transcriptTableView.needsScrollToBottom = false;
            transcriptTableView.reloadData();
            transcriptTableView.contentInsetTop = Math.Max(
                Units.s(20),
                transcriptTableView.height - transcriptTableView.bottomReserve - transcriptTableView.rowsHeight);
            transcriptTableView.contentInsetBottom = transcriptTableView.bottomReserve;
            transcriptTableView.scrollToBottom();
        }
    }

    public override void teardown()
    {
        base.teardown();

        // Together with the steps below, this undoes what viewDidLoad started: the timer, the
        // connecting animation, audio monitoring, the transcript and wave, and the energy saver
        // handler.
        durationTimer.stop();

        connectingView.stopAnimating();
        controller.stopAudioMonitoring();

        transcriptTableView.teardown();
        waveView.teardown();

        PowerManager.EnergySaverStatusChanged -= onEnergySaverStatusChanged;
    }

    /// <summary>
    /// Refreshes the title, the assistant avatar and the contact and participant avatars. For the
    /// user's own VoIP call only the assistant avatar remains: the contact avatar is hidden and the
    /// participants are cleared and animated out.
    /// </summary>
    void updateHeaderUI(CallDelegate call)
    {
        AssistantResolution? assistant = resolveLiveAssistant(call);
        contactLabel.text = headerTitle(call, assistant);
        refreshAssistantAvatar(assistant);
        AutomationProperties.SetName(contactAvatarView, call.resolvedName);

        bool isSelfVoipCall = controller.isSelfVoipCall;
        contactAvatarView.isHidden = isSelfVoipCall;
        if (isSelfVoipCall)
        {
            // The snapshot is taken before Clear so the removed views can still be animated away.
            List<ImageView> removed = participantAvatarViews;
            participantAvatarEntries.Clear();
            animateHeaderAvatarTransition(new List<ImageView>(), removed);
            return;
        }

        Contact.setProfileImage(call, contactAvatarView);
        rebuildParticipantAvatars(call);
    }

    static double headerAvatarSize => Units.s(112);

    /// <summary>
    /// Order is assistant, contact, then participants, counting only views that are not hidden.
    /// This order sets both left-to-right placement and stacking.
    /// </summary>
    List<ImageView> visibleHeaderAvatarViews => new[] { daltaliaAvatarView, contactAvatarView }.Concat(participantAvatarViews)
        .Where(view => !view.isHidden)
        .ToList();

    /// <summary>
    /// A new avatar is added directly to the root view, and restackHeaderAvatars orders it
    /// afterwards.
    /// </summary>
    ImageView makeParticipantAvatarView()
    {
        ImageView view = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFill };
        base.view.addSubview(view);
        return view;
    }

    void rebuildParticipantAvatars(CallDelegate call)
    {
        // Participants are keyed by normalized phone number, not by list index, so entries stay
        // stable as the participant list grows.
        string normalize(string phone) => StringDaltalia.toE164(phone) ?? phone;

        // Calls without a raw record show no participants, and any existing participant avatars
        // are animated away.
        if (!(call is Call { raw: { } raw }))
        {
            List<ImageView> emptyOld = participantAvatarViews;
            participantAvatarEntries.Clear();
            animateHeaderAvatarTransition(new List<ImageView>(), emptyOld);
            return;
        }

        List<(string Key, Action<ImageView> Configure)> participants = new();
        HashSet<string> includedIdentities = new();

        // The viewer's own avatar comes first, once they have joined.
        if (raw.body.flags is { joined: true } && !controller.isSelfVoipCall)
        {
            string userPhone = Observers.user.phoneNumber;
            // The user: and phone: prefixes keep the viewer's own key apart from a participant key
            // with the same number.
            string userKey = $"user:{normalize(userPhone)}";
            participants.Add((userKey, imageView =>
            {
                // Prefers the viewer's contact entry, found by E.164 number. Otherwise an image is
                // generated from the user name, or from the phone when the name is empty.
                if (StringDaltalia.toE164(userPhone) is { } phonePlus && Observers.contacts.contact(phonePlus) is { } contact)
                {
                    Contact.setProfileImage(contact, imageView);
                    return;
                }
                string name = Observers.user.name.Length == 0 ? userPhone : Observers.user.name;
                imageView.image = ProfileImages.generateProfileImage(name);
            }));
            // The raw, unnormalized phone is what is passed to displayedOtherParticipantPhones.
            includedIdentities.Add(userPhone);
        }

        foreach (string participant in new Call(raw).displayedOtherParticipantPhones(includedIdentities))
        {
            string key = $"phone:{normalize(participant)}";
            participants.Add((key, imageView => Contact.setProfileImage(participant, imageView)));
        }

        // Diff against the previous render: unchanged participants keep their existing avatar view,
        // so only added and removed avatars animate.
        Dictionary<string, ImageView> oldByKey = participantAvatarEntries.ToDictionary(entry => entry.key, entry => entry.view);
        HashSet<string> desiredKeys = participants.Select(item => item.Key).ToHashSet();
        // Views whose key is no longer wanted are collected for the fade-out.
        List<ImageView> removedViews = oldByKey.Where(entry => !desiredKeys.Contains(entry.Key)).Select(entry => entry.Value).ToList();

        List<ImageView> addedViews = new();
        var newEntries = participants.Select(item =>
        {
            // A key not seen before gets a new view, which is configured and left at alpha 0 so
            // the transition fades it in. A known key reuses its view and only reconfigures the
            // image.
            if (!oldByKey.TryGetValue(item.Key, out var reusable))
            {
                reusable = makeParticipantAvatarView();
                item.Configure(reusable);
                reusable.alpha = 0;
                addedViews.Add(reusable);
                return (item.Key, reusable);
            }

            item.Configure(reusable);
            return (item.Key, reusable);
        }).ToList();

        // The new list replaces the old one, so avatar positions follow the current participant
        // order.
        participantAvatarEntries.Clear();
        participantAvatarEntries.AddRange(newEntries);
        animateHeaderAvatarTransition(addedViews, removedViews);
    }

    void animateHeaderAvatarTransition(List<ImageView> added, List<ImageView> removed)
    {
        // After the first run, a rebuild with no added or removed avatars does no placement here;
        // viewDidLayoutSubviews still places the avatars.
        if (hasAnimatedHeaderAvatars && added.Count == 0 && removed.Count == 0)
        {
            return;
        }

        // Final frames cover the views that remain visible, including added ones. Removed views
        // are no longer in participantAvatarEntries, so they get no frame.
        List<ImageView> visibleAfter = visibleHeaderAvatarViews;
        List<Rect> newFrames = headerAvatarFrames(visibleAfter.Count);

        // First appearance: place every avatar at its final frame without animation.
        if (!hasAnimatedHeaderAvatars)
        {
            hasAnimatedHeaderAvatars = true;
            for (int i = 0; i < visibleAfter.Count; i++)
            {
                place(visibleAfter[i], newFrames[i]);
            }
            foreach (ImageView view in added)
            {
                view.alpha = 1;
            }
            foreach (ImageView view in removed)
            {
                view.removeFromSuperview();
            }
            restackHeaderAvatars(visibleAfter);
            return;
        }

        // Newly added avatars start at half size centered on their final spot.
        for (int i = 0; i < visibleAfter.Count; i++)
        {
            if (added.Contains(visibleAfter[i]))
            {
                place(visibleAfter[i], frame: halved(newFrames[i]));
            }
        }

        restackHeaderAvatars(visibleAfter);

        // The animation lasts 0.45, and removed views are taken out of their superview only in the
        // completion, after they have faded.
        ViewAnimation.animate(0.45, () =>
        {
            for (int i = 0; i < visibleAfter.Count; i++)
            {
                place(visibleAfter[i], newFrames[i]);
            }
            foreach (ImageView view in added)
            {
                view.alpha = 1;
            }
            // Removed avatars fade out while shrinking in place.
            foreach (ImageView view in removed)
            {
                view.alpha = 0;
                place(view, frame: halved(view.frame));
            }
        }, () =>
        {
            foreach (ImageView view in removed)
            {
                view.removeFromSuperview();
            }
        }, 0);
    }

    /// <summary>
    /// Returns a centered rectangle at half size. Example: (100, 50, 112, 112) becomes (128, 78,
    /// 56, 56).
    /// </summary>
    static Rect halved(Rect frame) => new Rect(
        frame.X + frame.Width / 4, frame.Y + frame.Height / 4, frame.Width / 2, frame.Height / 2);

    static void place(ImageView view, Rect frame)
    {
        view.topLeft(frame.X, frame.Y, frame.Width, frame.Height);
        view.cornerRadius = frame.Width / 2; // recomputed per frame so the avatar stays a circle
    }

    /// <summary>
    /// Returns one square frame per avatar in a single row, centered horizontally at a fixed
    /// distance below the top safe-area inset. A count of zero or one gives a single centered
    /// frame.
    /// </summary>
    List<Rect> headerAvatarFrames(int count)
    {
        double size = headerAvatarSize;
        double top = safeAreaInsets.top + Units.s(68);
        if (count <= 1)
        {
            return [new Rect((view.width - size) / 2, top, size, size)];
        }

        // Each avatar overlaps the previous one by at least Units.s(24), more if needed to keep the
        // whole row within the view's width minus Units.s(32).
        double overlap = Math.Max(Units.s(24), (count * size - (view.width - Units.s(32))) / (count - 1));
        // Example, taking Units.s(n) as n, with width 390 and size 112: three avatars give overlap
        // max(24, (336 − 358) / 2) = 24, total 288, start 51, and x values 51, 139 and 227. Four
        // avatars give overlap max(24, 90 / 3) = 30, total 358 and start 16.
        double total = count * size - (count - 1) * overlap;
        double startX = (view.width - total) / 2;
        return Enumerable.Range(0, count).Select(i => new Rect(
            startX + i * (size - overlap), top, size, size)).ToList();
    }

    void restackHeaderAvatars(List<ImageView> avatars)
    {
        if (avatars.Count <= 1)
        {
            return;
        }

        // Reverse order so the leftmost avatar ends up on top.
        foreach (ImageView avatar in avatars.AsEnumerable().Reverse())
        {
            view.bringSubviewToFront(avatar);
        }

        // The back button is brought to the front last, so overlapping avatars never cover it.
        view.bringSubviewToFront(backButton);
    }

    // Self VoIP calls show the assistant's name; other calls name the assistant and the contact,
    // plus the number of further participants.
    string headerTitle(CallDelegate? call, AssistantResolution? assistant)
    {
        if (controller.isSelfVoipCall)
        {
            return assistant?.displayName ?? "Daltalia";
        }

        ConversationStruct? raw = (call as Call)?.raw;
        if (raw == null)
        {
            // Without a raw record the title is only the assistant and the resolved name.
            return StringAcheron.format("%@ & %@".localized, assistant?.displayName ?? "Daltalia", call!.resolvedName);
        }

        // This branch falls back to the localized Assistant, not to Daltalia as the branches above
        // do.
        string assistantName = assistant?.displayName ?? "Assistant".localized;
        bool userJoined = raw.body.flags?.joined == true;
        List<string> included = userJoined ? new List<string> { Observers.user.phoneNumber } : new();
        int otherCount = new Call(raw).displayedOtherParticipantPhones(included).Count;
        // A joined viewer counts as one extra person. Example: assistant A, name B, a joined
        // viewer and two other phones give totalOtherCount 3, which formats as A, B + 3 with the
        // unlocalized format.
        int totalOtherCount = (userJoined ? 1 : 0) + otherCount;

        if (totalOtherCount <= 0)
        {
            return StringAcheron.format("%@ & %@".localized, assistantName, call!.resolvedName);
        }
        return StringAcheron.format("%@, %@ + %lld".localized, assistantName, call!.resolvedName, (long)totalOtherCount);
    }

    /// <summary>
    /// Pairs an assistant id with the assistant found for it, which is null when the id is unknown.
    /// </summary>
    sealed record AssistantResolution(string id, Assistant? assistant)
    {
        /// <summary>
        /// Returns the trimmed name, or the localized Assistant when the name is missing or blank.
        /// </summary>
        public string displayName {
            get {
                string name = assistant?.name.Trim() ?? "";
                return name.Length == 0 ? "Assistant".localized : name;
            }
        }
    }

    /// <summary>
    /// Finds the call to read the assistant from, in this order: the supplied call, this.call, the
    /// Modal context's call, the own VoIP call by sid, then the newest active in-app VoIP call by
    /// createdAt. The assistant id comes from that call, or else from Daltalia.currentAssistantId,
    /// and with neither the result is null.
    /// </summary>
    AssistantResolution? resolveLiveAssistant(CallDelegate? suppliedCall = null)
    {
        ConversationStruct? call = (suppliedCall as Call)?.raw;
        call ??= (this.call as Call)?.raw ?? (context as LiveCallContext.Modal)?.call.raw;

        if (call == null)
        {
            // No call yet: fall back to the own VoIP call, or the newest active in-app VoIP call.
            string? selfId = Observers.room.self_call_sid;
            ConversationStruct? selfCall = string.IsNullOrEmpty(selfId) ? null : voipCall(selfId, Observers.calls.calls)?.raw;
            selfCall ??= Observers.calls.calls
                .Where(candidate => Call.isActive(candidate.raw) && candidate.raw.body.isInAppVoip)
                .MaxBy(candidate => candidate.raw.createdAt)?.raw;
            call = selfCall;
        }
        string? assistantId = call?.resolvedActiveAssistantId ?? Daltalia.currentAssistantId;
        return assistantId == null ? null : new(assistantId, Observers.assistants.assistant(assistantId));
    }

    void refreshAssistantAvatar(AssistantResolution? resolution)
    {
        // Unknown assistant: fall back to the app icon.
        daltaliaAvatarView.image = resolution is { } resolved
            ? AssistantAvatar.image(resolved.assistant?.avatar ?? "", resolved.displayName, headerAvatarSize)
            : Daltalia.appIconImage;
        // The automation id carries the assistant id, or an unknown marker when there is no
        // resolution.
        AutomationProperties.SetAutomationId(daltaliaAvatarView, resolution is { } current ? $"live-call-assistant-{current.id}" : "live-call-assistant-unknown");
        AutomationProperties.SetName(daltaliaAvatarView, resolution?.displayName ?? "Daltalia");
    }

    /// <summary>
    /// When an avatar load is announced, the assistant is resolved again from current state, so a
    /// late avatar replaces the fallback image.
    /// </summary>
    void onAssistantAvatarLoaded()
    {
        refreshAssistantAvatar(resolveLiveAssistant());
    }
}
