/*
 * Drives the buttons of a live call screen in two contexts: in voip context it acts on the
 * device's own VoIP session, and in modal context it acts on one viewed call through server
 * call-control requests. Join and listen toggles either go through a call this device carries
 * itself or through LiveKit primary and monitor connections, whose state is mirrored into
 * Observers.room and the audio claims in Observers.audio. Attachments from the camera, photo
 * library or file picker are encoded or copied into the app's Documents directory, uploaded, and
 * sent as an attachment-only call message. After state changes, refreshControlsState and
 * syncDynamicIsland push isMuted, isJoined and isListening to the controls and the live activity.
 * Per-button in-flight flags make repeated taps do nothing while a request is pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acheron;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.Storage;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace IxvoTia;

public partial class LiveCallController
{
    /// <summary>
    /// UI work goes through this only when it is a LiveCallViewController, and alerts and
    /// presentations are skipped when it is null.
    /// </summary>
    public AEViewController vc;
    /// <summary>
    /// Selects which branch every action takes; the Modal case carries the viewed call that
    /// activeCall falls back to.
    /// </summary>
    public LiveCallContext context = LiveCallContext.voip;
    /// <summary>
    /// Set by syncModalState and preferred over the modal's own call in activeCall, so a server
    /// refresh wins over the snapshot the modal opened with.
    /// </summary>
    public ConversationStruct callData; // just for the modal context
    /// <summary>
    /// Reads and writes go to the shared VoIP observer in voip context and to the local
    /// modalMuteState otherwise, so a modal never changes the device's own mute flag.
    /// </summary>
    public bool isMuted
    {
        get
        {
            if (context is LiveCallContext.Voip)
                return Observers.voip.isMuted;
            else
                return modalMuteState;
        }
        set
        {
            if (context is LiveCallContext.Voip)
                Observers.voip.isMuted = value;
            else
                modalMuteState = value;
        }
    }
    private bool modalMuteState = false; // modal-only, backed by callData.body.flags.mute from the server
    /// <summary>
    /// Set optimistically by onJoinTapped before the server answers, and overwritten from the
    /// server's joined flag by syncModalState in modal context.
    /// </summary>
    public bool isJoined = false;
    public bool isListening = false;
    /// <summary>
    /// Captured at the moment of joining so leaving can restore it: if the user was listening
    /// before, leaving keeps the audio; if not, leaving also drops the audio connection.
    /// </summary>
    private bool wasListeningBeforeJoin = false;
    /// <summary>
    /// Each flag marks one attachment source as busy; every change to them is followed by
    /// rebuildMoreMenu so the menu reflects it.
    /// </summary>
    public bool isUploadingFiles;
    public bool isUploadingPhotos;
    public bool isUploadingCamera;

    /// <summary>
    /// The server's isSelfCall flag wins when present; only when it is absent are the two numbers
    /// compared. Example: flag null, both numbers non-empty and equal → true; either number empty →
    /// false; no active call → false.
    /// </summary>
    public bool isSelfCall
    {
        get
        {
            var call = activeCall;
            if (call == null) return false;
            return call.body.flags?.isSelfCall ??
                   (!string.IsNullOrEmpty(call.fromPhoneNo) &&
                    !string.IsNullOrEmpty(call.toPhoneNo) &&
                    call.fromPhoneNo == call.toPhoneNo);
        }
    }
    /// <summary>
    /// A self call only counts here in voip context; in modal context this is false whatever the
    /// call is.
    /// </summary>
    public bool isSelfVoipCall => context is LiveCallContext.Voip && isSelfCall;

    /// Resyncs the "am I joined/listening?" flags from the server's authoritative state for the current call.
    public void syncListeningState()
    {
        var call = activeCall;
        if (call == null) return;
        // Skips while a listen or join request is pending, so a resync cannot overwrite the
        // optimistic flags those handlers set before their requests finish.
        if ((controlsView?.audioButton.isInFlight ?? false) || (controlsView?.joinButton.isInFlight ?? false)) return;

        // Calls carried on this device read listening from the carrying connection; other calls
        // ask the room observer whether any LiveKit audio is connected for the call's audio key.
        if (carriedHere(call))
        {
            isListening = WhatsAppCalls.shared.listeningHere;
        }
        else
        {
            var callSID = ConversationStructCall.get_audioKey(call.body);
            isListening = Observers.room.isAudioConnected(callSID);
        }
    }

    /// Whether this device carries this call itself. Those calls never touch LiveKit.
    private bool carriedHere(ConversationStruct call) => WhatsAppCalls.shared.carries(call.id);

    /// <summary>
    /// Hands listening and talking for the call to the carrying connection (empty room name when
    /// the provider has none), then reads listeningHere back instead of trusting the requested
    /// value, refreshes the UI and calls done last. Being async void, callers carry on before it
    /// finishes.
    /// </summary>
    private async void setHere(ConversationStruct call, bool listening, bool talking, Action done)
    {
        await WhatsAppCalls.shared.setHere(call.id, call.body.provider?.roomName ?? "", listening, talking);
        isListening = WhatsAppCalls.shared.listeningHere;
        refreshControlsState();
        syncDynamicIsland();
        done?.Invoke();
    }

    /// The ConversationStruct the header buttons should act on, depending on context. In `.modal` context it is
    /// the viewed call; otherwise it is the call matching `self_call_sid`, looked up among the active calls first
    /// and then among all calls.
    public ConversationStruct activeCall
    {
        get
        {
            if (context is LiveCallContext.Modal modal && modal.call is Call modalCall)
                return callData ?? modalCall.raw;
            // Example: no active call matches self_call_sid but an ended call in the full list
            // does → that call's raw struct is returned; no match in either list → null.
            return (Observers.calls.activeCalls.FirstOrDefault(call => call.raw.body.provider?.callSid == Observers.room.self_call_sid) ?? Observers.calls.calls.FirstOrDefault(call => call.raw.body.provider?.callSid == Observers.room.self_call_sid))?.raw;
        }
    }

    /// <summary>
    /// Null whenever vc is not a LiveCallViewController, so every button access through it is
    /// conditional.
    /// </summary>
    private LiveCallControlsView controlsView => (vc as LiveCallViewController)?.controlsView;

    /// <summary>
    /// Uses the LiveCallViewController's own dismiss when available and the base controller's
    /// otherwise, both with true; does nothing when vc is null.
    /// </summary>
    private void dismissScreen()
    {
        if (vc is LiveCallViewController lv)
            lv.dismiss(true);
        else
            vc?.dismiss(true);
    }

    /// Shared "End" action for either context. In `.voip` context it deactivates the Voip state; in `.modal`
    /// context it ends the viewed call through the server and leaves Voip state untouched.
    public void onEndTapped()
    {
        // A second tap while ending is in flight is ignored; this method never resets the flag,
        // and the screen is dismissed 1.5 seconds later.
        if (controlsView?.endButton.isInFlight ?? false) return;

        // All buttons are disabled and the live activity is ended before the context-specific
        // work, so the UI stops reacting at once whatever the request's outcome.
        controlsView?.setButtonsEnabled(false);
        controlsView?.endButton.setInFlight(true);
        Observers.dynamicIsland.endActivity();

        switch (context)
        {
            case LiveCallContext.Voip:
                // Deactivation is left entirely to the voip observer; the screen then closes 1.5
                // seconds later on the main queue.
                Observers.voip.deactivate();
                DispatchQueue.main.asyncAfter(1.5, dismissScreen);
                break;

            case LiveCallContext.Modal:
                if (activeCall is not { } call) return;

                // A call carried on this device is ended locally first, then the server is asked
                // to end it; only after the server succeeds is any LiveKit audio still connected
                // for the call dropped.
                if (carriedHere(call)) WhatsAppCalls.shared.endHere(call.id);
                callControls(call, "end_call", completion: () =>
                {
                    if (Observers.room.isAudioConnected(ConversationStructCall.get_audioKey(call.body)))
                        disconnectFromLiveKit(ConversationStructCall.get_audioKey(call.body));
                });

                DispatchQueue.main.asyncAfter(1.5, dismissScreen);
                break;
        }
    }

    public void onMuteTapped()
    {
        // Repeat taps are ignored while a mute change is pending; every path below clears the flag
        // again, including failures and the no-call case.
        if (controlsView?.muteButton.isInFlight ?? false) return;

        controlsView?.muteButton.setInFlight(true);

        switch (context)
        {
            case LiveCallContext.Voip:
                // The target state is captured before the async work, so the request and the final
                // isMuted value agree even if isMuted changes meanwhile.
                var shouldMute = !isMuted;
                toggleMicrophone();
                break;

                async void toggleMicrophone()
                {
                    try
                    {
                        // Prefers the call whose primary audio is connected and falls back to
                        // self_call_sid; when that target has no audio connected the microphone is
                        // left alone and only the flag changes.
                        var target = Observers.room.currentAudioConnectedCallSID ?? Observers.room.self_call_sid;
                        if (target.Length > 0 && Observers.room.isAudioConnected(target))
                        {
                            try
                            {
                                // If switching the microphone throws, the method returns before
                                // updating isMuted, so the button keeps its old state; the finally
                                // block still clears in-flight.
                                await LiveKit.setMicrophone(!shouldMute);
                            }
                            catch (Exception ex)
                            {
                                Log.print($"Failed to {(shouldMute ? "mute" : "unmute")} local microphone: {ex}");
                                return;
                            }
                        }
                        isMuted = shouldMute;
                        refreshControlsState();
                    }
                    finally
                    {
                        controlsView?.muteButton.setInFlight(false);
                    }
                }

            case LiveCallContext.Modal:
                if (activeCall is not { } call)
                {
                    controlsView?.muteButton.setInFlight(false);
                    return;
                }
                // The control is chosen from the current local state, and the local flag flips
                // only after the server confirms; a failure leaves it unchanged.
                var control = isMuted ? "unmute_daltalia" : "mute_daltalia";
                callControls(call, control, completion: () =>
                {
                    isMuted = !isMuted;
                    refreshControlsState();
                    controlsView?.muteButton.setInFlight(false);
                }, failure: _ => controlsView?.muteButton.setInFlight(false));
                break;
        }
    }

    /// Keeps the modal-local mute and joined state in sync with the server's state for the viewed call.
    public void syncModalState(ConversationStruct call)
    {
        // Ignored outside modal context, so a viewed call's flags never overwrite voip state.
        if (context is not LiveCallContext.Modal) return;
        callData = call;
        // A missing flags object or a null mute or joined value counts as false.
        modalMuteState = call.body.flags?.mute == true;
        isJoined = call.body.flags?.joined == true;
    }

    /// Opens the contact picker so a picked person can be added to the call ("Add Person").
    public void onAddTapped()
    {
        // Does nothing without an active call or a controller to present from; the call is
        // captured now, so the picked contact is added to the call seen at tap time.
        if (activeCall is not { } call || vc == null) return;

        // The third closure formats each group's primary contact number for display in the picker.
        var picker = new IntroductionContactPickerViewController(
            group => onContactPicked(call, group),
            null,
            group => Daltalia.formatPhoneNumber(group.primaryContact.phoneNumber));
        // Presented as a sheet that can rest at medium or large height.
        var nav = new AENavigationController(picker)
        {
            sheetDetents = [SheetDetent.medium, SheetDetent.large],
        };
        vc.present(nav);
    }

    private void onContactPicked(ConversationStruct call, ContactGroup group)
    {
        var phoneNumbers = group.contacts
            .Select(contact => contact.phoneKey)
            .OfType<string>();

        // Only the first non-null phoneKey in the group is used; a group with none gets the
        // generic failure alert.
        var phoneNumber = phoneNumbers.FirstOrDefault();
        if (phoneNumber == null)
        {
            presentAddAlert("Unable to Add".localized, "We couldn't add this person to the call. Please try again.".localized);
            return;
        }

        // Falls back to the number when the display name is empty; this name is used in alerts and
        // sent with the request.
        var name = group.displayName.Length > 0 ? group.displayName : phoneNumber;

        // The VoIP line itself is already on the call.
        var voipNumber = Observers.user.voip_number;
        // The VoIP number is normalized to E.164 when possible before comparing with the picked
        // key; an empty VoIP number skips this check.
        if (voipNumber.Length > 0 && (StringDaltalia.toE164(voipNumber) ?? voipNumber) == phoneNumber)
        {
            presentAddAlert("That's Daltalia".localized, "Daltalia is already on this call.".localized);
            return;
        }

        if (isNumberAlreadyInCall(phoneNumber, call))
        {
            // Only decides the wording: the user's own number gets "You are already…", anyone else
            // is named.
            var isFromUser = (StringDaltalia.toE164(Observers.user.phoneNumber) ?? Observers.user.phoneNumber) == phoneNumber;
            presentAddAlert(
                "Already in Call".localized,
                isFromUser
                    ? "You are already in this call.".localized
                    : StringAcheron.format("%@ is already a participant in this call.".localized, name));
            return;
        }

        // Sends one entry with name and phoneNumber under people_to_add; success needs no further
        // handling here.
        callControls(
            call,
            "add_person",
            completion: () => {},
            [new Dictionary<string, string>
            {
                ["name"] = name,
                ["phoneNumber"] = phoneNumber,
            }],
            failure: error =>
            {
                Log.print("Unable to add " + name + " to call: " + error);

                // A bare "HTTP <status>" error can't tell us what went wrong, so we present the same friendly
                // message rather than surfacing a raw status code to the user.
                var friendly = error.Length == 0 || error.StartsWith("HTTP ");
                presentAddAlert(
                    "Unable to Add".localized,
                    friendly
                        ? "We couldn't add this person to the call. Please try again.".localized
                        : error);
            });
    }

    private void presentAddAlert(string title, string message)
    {
        // Single OK button; nothing is shown when vc is null.
        var alert = new Alert(title, message, Alert.Style.alert);
        alert.addAction("OK".localized, Alert.ActionStyle.@default);
        if (vc != null) alert.present(vc);
    }

    /// Whether `e164` already belongs to the call's contact, the joined user, or another participant.
    private bool isNumberAlreadyInCall(string e164, ConversationStruct call)
    {
        // Each stored number is normalized with toE164 and kept raw when it can't be, and the
        // candidate is normalized the same way before the lookup.
        var seen = new HashSet<string>();
        void add(string value)
        {
            seen.Add(StringDaltalia.toE164(value) ?? value);
        }

        var contactNumber = ConversationStructCall.get_contactNumber(call);
        // The contact number is only added when it normalizes; unlike add, no raw fallback is kept
        // for it.
        if (contactNumber != null && StringDaltalia.toE164(contactNumber) is { } normalizedContact) seen.Add(normalizedContact);
        // The user's own number counts only when the server says the user has joined. Example:
        // joined user U and participants [P, ""] → set holds the contact, U and P, and a candidate
        // normalizing to U returns true.
        if (call.body.flags?.joined == true)
        {
            var userNumber = Observers.user.phoneNumber;
            if (userNumber.Length > 0) add(userNumber);
        }
        // A missing participants list is treated as empty, and empty entries are skipped.
        foreach (var participant in call.body.otherParticipants ?? [])
        {
            if (participant.Length > 0) add(participant);
        }

        return seen.Contains(StringDaltalia.toE164(e164) ?? e164);
    }

    private bool isUploading => isUploadingFiles || isUploadingPhotos || isUploadingCamera;

    public void onFilesTapped()
    {
        (vc as LiveCallViewController)?.launchDocumentPicker();
    }

    public void onPhotosTapped()
    {
        (vc as LiveCallViewController)?.launchPhotoLibrary();
    }

    public void onCameraTapped()
    {
        (vc as LiveCallViewController)?.launchCamera();
    }

    /// <summary>
    /// Photo library batch counters: handlePhotoLibraryImages sets the expected count and resets
    /// the received one, and markPhotoLibraryItemReceived sends once the two meet.
    /// </summary>
    private int expectedPhotoCount;
    private int receivedPhotoCount;

    /// <summary>
    /// Creates the directory on every access if it is missing, so callers can write into it without
    /// checking.
    /// </summary>
    private static string documentsDirectory
    {
        get
        {
            var directory = Path.Combine(Acheron.AcheronApp.directory, "Documents");
            Directory.CreateDirectory(directory);
            return directory;
        }
    }

    /// Encodes to JPEG (quality 0.8) in the app's Documents directory, returning the destination URL along with a
    /// decoded preview, or null on any failure.
    private static async Task<(Uri url, Image preview)?> writeJPEG(StorageFile source, string fileName)
    {
        // Decodes the source into a BGRA8 premultiplied bitmap, writes it as JPEG, then reads the
        // written file back for the preview; an exception at any step yields null, which callers
        // treat as a photo that produced nothing.
        try
        {
            var url = Path.Combine(documentsDirectory, fileName);
            using (var input = await source.OpenReadAsync())
            {
                var decoder = await BitmapDecoder.CreateAsync(input);
                var bitmap = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);

                var folder = await StorageFolder.GetFolderFromPathAsync(documentsDirectory);
                // ReplaceExisting makes a name clash overwrite the old file; both callers pass
                // fresh UUID names.
                using var destination = await (await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting)).OpenAsync(FileAccessMode.ReadWrite);

                // ImageQuality is passed as a single-precision float value.
                var properties = new BitmapPropertySet { ["ImageQuality"] = new BitmapTypedValue((float)0.8, Windows.Foundation.PropertyType.Single) };
                var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, destination, properties);
                encoder.SetSoftwareBitmap(bitmap);
                await encoder.FlushAsync();
            }

            // The encoder stream was closed when the using block ended, so the preview is decoded
            // from exactly the bytes that will be uploaded.
            var previewData = await File.ReadAllBytesAsync(url);
            var preview = await Image.decode(previewData);
            return (new Uri(url), preview);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// Camera mode — encodes the freshly captured photo in the app's Documents directory, appends it to
    /// the shared `voiceModeAttachments` tray, and flushes it immediately.
    public async void handleCameraImage(StorageFile photo)
    {
        // The busy flag and menu rebuild come before encoding so the menu shows work in progress;
        // if encoding fails the flag is cleared and nothing is queued or sent.
        isUploadingCamera = true;
        controlsView?.rebuildMoreMenu();

        var fileName = StringAcheron.uuid() + ".jpg";
        var written = await writeJPEG(photo, fileName);
        if (!written.HasValue)
        {
            isUploadingCamera = false;
            controlsView?.rebuildMoreMenu();
            return;
        }

        var attachment = new ChatAttachment(written.Value.url, ChatAttachment.AttachmentType.image, written.Value.preview, fileName);
        voiceModeAttachments.Add(attachment);
        Observers.attachments.startUpload(attachment);
        // The flag is cleared only after the send attempt finishes, whether or not the upload or
        // send succeeded.
        waitForUploadsAndSend(() =>
        {
            isUploadingCamera = false;
            controlsView?.rebuildMoreMenu();
        });
    }

    /// Photo library mode — arms the counter for `count` items and shows the uploading state.
    public void handlePhotoLibraryImages(int count)
    {
        // Must run before the per-item handlers, which each count one received item. Example:
        // count 3 → the third markPhotoLibraryItemReceived starts the send.
        isUploadingPhotos = true;
        expectedPhotoCount = count;
        receivedPhotoCount = 0;
        controlsView?.rebuildMoreMenu();
    }

    /// Photo library mode — each resolved image gets encoded into the app's Documents directory, appended to the
    /// shared `voiceModeAttachments` tray, and uploaded immediately.
    public async void handlePhotoLibraryImage(StorageFile photo)
    {
        var fileName = StringAcheron.uuid() + ".jpg";
        var written = await writeJPEG(photo, fileName);
        if (!written.HasValue)
        {
            // A failed encode still counts as received, so the batch can still reach its expected
            // count and send.
            markPhotoLibraryItemReceived();
            return;
        }

        var attachment = new ChatAttachment(written.Value.url, ChatAttachment.AttachmentType.image, written.Value.preview, fileName);
        voiceModeAttachments.Add(attachment);
        Observers.attachments.startUpload(attachment);
        markPhotoLibraryItemReceived();
    }

    /// Photo library mode — each resolved video is appended to the shared tray and uploaded immediately.
    public void handlePhotoLibraryVideo(ChatAttachment attachment)
    {
        voiceModeAttachments.Add(attachment);
        Observers.attachments.startUpload(attachment);
        markPhotoLibraryItemReceived();
    }

    /// <summary>
    /// Example: expected 2 → the first call makes received 1 and returns; the second makes it 2,
    /// and 2 &lt; 2 is false, so waitForUploadsAndSend starts and clears the busy flag when done.
    /// </summary>
    public void markPhotoLibraryItemReceived()
    {
        receivedPhotoCount++;
        if (receivedPhotoCount < expectedPhotoCount) return;

        waitForUploadsAndSend(() =>
        {
            isUploadingPhotos = false;
            controlsView?.rebuildMoreMenu();
        });
    }

    /// Imports picked files to the app-owned Documents folder and sends them as an attachment-only call message.
    /// `completion` is invoked on every path.
    public async void importAndSendDocuments(List<StorageFile> files, Action completion = null)
    {
        // The call id is taken before any awaiting, so the files go to the call that was active
        // when sharing began.
        var callId = activeCall?.id;
        if (callId == null)
        {
            presentAttachmentError("The call ended before the files could be shared.".localized);
            completion?.Invoke();
            return;
        }

        try
        {
            var attachments = new List<ChatAttachment>();
            foreach (var file in files)
            {
                // Files are imported one at a time; the first failure throws and abandons the
                // whole batch before any upload starts.
                attachments.Add(await importDocument(file));
            }
            // An empty file list ends here as an import failure.
            if (attachments.Count == 0)
                throw new LiveCallAttachmentException(LiveCallAttachmentError.importFailed);

            foreach (var attachment in attachments)
                Observers.attachments.startUpload(attachment);
            // Waits on every upload with the same 300 bound that waitForUploadsAndSend uses; a
            // false result aborts before anything is sent.
            if (!await Observers.attachments.awaitUploads(attachments, 300))
                throw new LiveCallAttachmentException(LiveCallAttachmentError.uploadFailed);

            var (imageUrls, attachmentUrls) = Observers.attachments.getUploadedUrls(attachments);
            if (!await sendVoiceModeMessage(callId, imageUrls, attachmentUrls))
                throw new LiveCallAttachmentException(LiveCallAttachmentError.sendFailed);
        }
        catch (Exception error)
        {
            // importFailed and any exception that is not a LiveCallAttachmentException share the
            // default "choose them again" message.
            var message = (error as LiveCallAttachmentException)?.error switch
            {
                LiveCallAttachmentError.uploadFailed => "One or more files couldn't be uploaded. Please try again.".localized,
                LiveCallAttachmentError.sendFailed => "The files couldn't be shared with this call. Please try again.".localized,
                _ => "One or more files couldn't be opened. Please choose them again.".localized,
            };
            presentAttachmentError(message);
        }
        finally
        {
            completion?.Invoke();
        }
    }

    /// Makes an app-owned copy, picks the kind from the original file's extension and the attachment type by kind
    /// (an image needs a decodable preview; a video gets a best-effort thumbnail), keeping the original file name.
    /// Falls back to `.file` on any mismatch.
    private static async Task<ChatAttachment> importDocument(StorageFile file)
    {
        // An empty name gives neither an extension nor a display name, so it fails as
        // importFailed.
        var name = file.Name;
        if (name.Length == 0)
            throw new LiveCallAttachmentException(LiveCallAttachmentError.importFailed);
        // The UUID prefix keeps copies of same-named files from overwriting each other, while the
        // attachment keeps the original name.
        var copyName = StringAcheron.uuid() + "-" + name;
        var url = Path.Combine(documentsDirectory, copyName);
        try
        {
            // Any copy failure becomes importFailed so the caller's message mapping applies.
            File.Copy(file.Path, url, overwrite: true);
        }
        catch (Exception)
        {
            throw new LiveCallAttachmentException(LiveCallAttachmentError.importFailed);
        }

        Image preview = null;
        ChatAttachment.AttachmentType type;
        // The extension is passed without its dot. Example: "clip.mov" → "mov" goes to
        // fromExtension.
        AttachmentKind kind = AttachmentKindMitra.fromExtension(Path.GetExtension(name).TrimStart('.'));
        switch (kind)
        {
            case AttachmentKind.video:
            {
                type = ChatAttachment.AttachmentType.video;
                // A missing thumbnail leaves preview null; the type stays video either way.
                preview = await videoThumbnail(await StorageFile.GetFileFromPathAsync(url)) ?? preview;
                break;
            }
            case AttachmentKind.audio:
            {
                type = ChatAttachment.AttachmentType.audio;
                break;
            }
            case AttachmentKind.image:
            {
                var data = await File.ReadAllBytesAsync(url);
                // An image that fails to decode becomes a generic file, so image attachments from
                // this path always carry a preview.
                if (await Image.decode(data) is { } decoded)
                {
                    type = ChatAttachment.AttachmentType.image;
                    preview = decoded;
                }
                else
                {
                    type = ChatAttachment.AttachmentType.file;
                }
                break;
            }
            default:
            {
                // Anything else → generic file icon.
                type = ChatAttachment.AttachmentType.file;
                break;
            }
        }

        return new ChatAttachment(new Uri(url), type, preview, name);
    }

    /// Renders a preview image for a video file, or null on any failure.
    public static async Task<Image> videoThumbnail(StorageFile file)
    {
        try
        {
            // Asks the thumbnailer for a rendering with 400 as the size argument; null data or any
            // exception gives null.
            var data = await Thumbnailer.render(file.Path, 400);
            return data != null ? await Image.decode(data) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private void presentAttachmentError(string message)
    {
        var alert = new Alert("Unable to Share Files".localized, message, Alert.Style.alert);
        alert.addAction("OK".localized, Alert.ActionStyle.@default);
        if (vc != null) alert.present(vc);
    }

    /// Waits briefly, then for the tray's uploads (up to 300s), sends them as one call message and clears the tray.
    public async void waitForUploadsAndSend(Action completion = null)
    {
        // Just in case we waited too long and the call ended in the meantime
        var callId = activeCall?.id;

        // The call id was read before this half-second delay, so a call that ends during the wait
        // still gets the message sent with the earlier id.
        await Task.Delay(500);

        // A snapshot is taken so the list being awaited and sent stays fixed across the awaits
        // below.
        var attachments = voiceModeAttachments.ToList();
        // Example: call id null or empty tray → no waiting and the result is false; otherwise
        // every upload is awaited within the 300 bound.
        var uploadResult = callId != null && attachments.Count > 0 ? await Observers.attachments.awaitUploads(attachments, 300) : false;
        if (callId != null && attachments.Count > 0 && uploadResult)
        {
            // Send call message via DaltaliaAPI with attachment URLs and images
            var (imageUrls, attachmentUrls) = Observers.attachments.getUploadedUrls(attachments);
            await sendVoiceModeMessage(callId, imageUrls, attachmentUrls);
        }

        // The tray is cleared on every path (no call, nothing queued, failed upload or sent), and
        // completion runs afterward.
        voiceModeAttachments.Clear();
        completion?.Invoke();
    }

    private static Task<bool> sendVoiceModeMessage(string callId, List<string> imageUrls, List<string> attachmentUrls)
    {
        // content is empty, making this an attachment-only message; request_id is a fresh UUID on
        // every send.
        var apiParameters = new Dictionary<string, object>
        {
            ["request_id"] = StringAcheron.uuid(),
            ["call_id"] = callId,
            ["content"] = "",
            ["attachments"] = attachmentUrls,
            ["images"] = imageUrls,
            ["timezone"] = TimeZoneInfoAcheron.get_identifier(TimeZoneInfo.Local),
            ["online_search_results"] = new List<object>(),
            ["from_voice_mode"] = true
        };

        // Turns the success and failure callbacks into an awaitable bool; TrySetResult keeps a
        // second callback from throwing.
        var sent = new TaskCompletionSource<bool>();
        DaltaliaAPI.injectCallMessage(
            apiParameters,
            success: () =>
            {
                Log.print("Call message sent successfully");
                sent.TrySetResult(true);
            },
            failure: error =>
            {
                Log.print("Error sending call message: " + error);
                sent.TrySetResult(false);
            });
        return sent.Task;
    }

    // MARK: - Join/Audio

    /// Joins the call as a speaker, or leaves it again.
    public void onJoinTapped()
    {
        // Self calls are never joined; the tap is dropped before the in-flight flag is set.
        if (isSelfCall) return; // Block joining self-calls
        if (controlsView?.joinButton.isInFlight ?? false) return;

        controlsView?.joinButton.setInFlight(true);

        if (activeCall is not { } call)
        {
            controlsView?.joinButton.setInFlight(false);
            return;
        }

        // Carried call: never touch LiveKit. Join and leave through this device's own connection.
        if (carriedHere(call))
        {
            // For carried calls isJoined flips before the server answers, and the server request
            // and setHere run independently; only setHere's completion clears in-flight. Leaving
            // restores the earlier listening state, while joining turns on both listening and
            // talking.
            if (isJoined)
            {
                isJoined = false;
                callControls(call, "leave_call", completion: () => {});
                setHere(call, wasListeningBeforeJoin, false, () => controlsView?.joinButton.setInFlight(false));
            }
            else
            {
                wasListeningBeforeJoin = isListening;
                isJoined = true;
                callControls(call, "join_call", completion: () => {});
                setHere(call, true, true, () => controlsView?.joinButton.setInFlight(false));
            }
            return;
        }

        var callSID = ConversationStructCall.get_audioKey(call.body);
        // Read once before any await; the join branch still uses it afterward, because
        // disconnectExistingCallIfNeeded only drops another call's primary connection.
        var isPrimaryAudioConnected = Observers.room.isPrimaryAudioConnected(callSID);

        if (isJoined)
        {
            // Leaving
            if (isPrimaryAudioConnected)
            {
                // The microphone is switched off without waiting; if the user was listening before
                // joining, the primary connection stays up for listening.
                _ = LiveKit.setMicrophone(false);
                // If user wasn't listening before joining, disconnect from audio entirely
                if (!wasListeningBeforeJoin)
                {
                    disconnectFromLiveKit(callSID);
                }
            }

            // Local state changes right after the leave request is sent, without waiting for the
            // server; completion and failure only clear the in-flight flag.
            callControls(call, "leave_call", completion: () => controlsView?.joinButton.setInFlight(false), failure: _ => controlsView?.joinButton.setInFlight(false));
            isJoined = false;
            isListening = wasListeningBeforeJoin;
            refreshControlsState();
            syncDynamicIsland();
        }
        else
        {
            // Joining
            wasListeningBeforeJoin = isListening;
            join();

            async void join()
            {
                // Drops this call's monitor and any other call's primary audio first, so the
                // connect below does not run alongside another call's primary connection.
                await disconnectExistingCallIfNeeded(callSID);

                if (isPrimaryAudioConnected)
                {
                    await LiveKit.setMicrophone(true);
                }
                else
                {
                    // publish: true turns the microphone on once the primary connection is up.
                    connectToLiveKit(roomName: call.body.provider?.roomName ?? "", callSID: callSID, publish: true);
                }

                callControls(call, "join_call", completion: () => controlsView?.joinButton.setInFlight(false), failure: _ => controlsView?.joinButton.setInFlight(false));
                isJoined = true;
                isListening = true;
                refreshControlsState();
                syncDynamicIsland();
            }
        }
    }

    public void onKeypadTapped()
    {
        // The controls view is also the popover anchor, so the keypad only opens from the main
        // call view.
        if (activeCall == null || controlsView is not { } button) return;

        var keypad = new KeypadViewController
        {
            onSendDigits = tones =>
            {
                // The call is looked up again at send time, so tones go to the call active then
                // and are dropped if there is none.
                if (activeCall is { } call) sendDTMFTones(tones, call);
            },
            modalPresentationStyle = ModalPresentationStyle.popover,
            preferredContentSize = new Windows.Foundation.Size(Units.s(340.0), Units.s(420.0)),
            popoverSourceView = button,
            popoverPlacement = FlyoutPlacementMode.Top,
        };
        vc?.present(keypad);
    }

    private void sendDTMFTones(string tones, ConversationStruct call)
    {
        // Missing provider or config fields are sent as empty strings, except timezone, which
        // falls back to the device's local zone.
        var apiParameters = new Dictionary<string, object>
        {
            ["tones"] = tones,
            ["twilio_conference_sid"] = call.body.provider?.conferenceId ?? "",
            ["providers_id"] = call.providersId ?? "",
            ["message_back_language"] = call.body.config?.messageBackLanguage ?? "",
            ["timezone"] = call.body.config?.timezone ?? TimeZoneInfoAcheron.get_identifier(TimeZoneInfo.Local)
        };

        DaltaliaAPI.dialDigitsViaKeypad(
            apiParameters,
            success: () => { },
            failure: error => Log.print("Error sending DTMF tones: " + error));
    }

    /// Lets the current user hear the call without actually joining.
    public void onAudioTapped()
    {
        if (controlsView?.audioButton.isInFlight ?? false) return;
        // While joined the listen toggle does nothing; leaving through onJoinTapped restores the
        // earlier listening state.
        if (isJoined) return; // Already in call, don't toggle listen state

        controlsView?.audioButton.setInFlight(true);

        if (activeCall is not { } call)
        {
            controlsView?.audioButton.setInFlight(false);
            return;
        }

        // Carried call: toggle listening on this device's own connection, no LiveKit either way.
        if (carriedHere(call))
        {
            // Carried calls toggle by asking for the opposite of the current listening state,
            // always with talking off.
            setHere(call, !isListening, false, () => controlsView?.audioButton.setInFlight(false));
            return;
        }

        var callSID = ConversationStructCall.get_audioKey(call.body);

        // Any audio for the call, primary or monitor, means listening is on, so the tap turns it
        // off; disconnectFromLiveKit drops whichever kind is connected.
        if (Observers.room.isAudioConnected(callSID))
        {
            // Toggle off
            disconnectFromLiveKit(callSID, completion: () => controlsView?.audioButton.setInFlight(false));
            isListening = false;
            refreshControlsState();
            syncDynamicIsland();
        }
        else
        {
            // Toggle on
            listen();

            async void listen()
            {
                // When some call already holds the primary connection, this call is heard through
                // the monitor connection and the primary is left alone; otherwise a monitor on any
                // other call is dropped and this call takes the primary connection.
                if (Observers.room.currentAudioConnectedCallSID != null)
                {
                    connectMonitorToLiveKit(roomName: call.body.provider?.roomName ?? "", callSID: callSID, completion: () => controlsView?.audioButton.setInFlight(false));
                }
                else
                {
                    await disconnectExistingMonitorIfNeeded(callSID);
                    connectToLiveKit(roomName: call.body.provider?.roomName ?? "", callSID: callSID, completion: () => controlsView?.audioButton.setInFlight(false));
                }

                // The flags update right away, before the connection finishes; the connect's
                // completion only clears the in-flight flag.
                isListening = true;
                refreshControlsState();
                syncDynamicIsland();
            }
        }
    }

    /// Pushes the current state into the control views (if this is the main call view).
    private void refreshControlsState()
    {
        // Only the main call view has controls; in modal context the visible buttons also follow
        // the call's status.
        if (vc is not LiveCallViewController lv) return;
        lv.controlsView.updateState(isMuted: isMuted, isJoined: isJoined, isListening: isListening);
        if (context is LiveCallContext.Modal) lv.controlsView.setModalButtons(activeCall?.status);
    }

    private static int participantCount(ConversationStruct call)
    {
        // Example: user joined and two displayed other participants → 1 + 1 + 2 = 4. The user's
        // number is passed to displayedOtherParticipantPhones only when joined.
        var count = 1; // the other party
        if (call.body.flags?.joined == true) count += 1;
        List<string> userPhones = call.body.flags?.joined == true ? [Observers.user.phoneNumber] : [];
        count += new Call(call).displayedOtherParticipantPhones(userPhones, false).Count;
        return count;
    }

    /// <summary>
    /// Starts, updates, restarts or ends the live activity from isListening, isJoined and the
    /// active call's participant count.
    /// </summary>
    public void syncDynamicIsland()
    {
        var dynamicIsland = Observers.dynamicIsland;

        // Check if we're in a call that's different from the active one
        var callSID = activeCall is { } call ? ConversationStructCall.get_audioKey(call.body) : null;
        if (callSID != null)
        {
            var currentAudioConnectedCallSID = Observers.room.currentAudioConnectedCallSID;
            if (currentAudioConnectedCallSID != null && currentAudioConnectedCallSID != callSID && !isJoined)
            {
                // We've switched to a different call - don't update the island for this controller
                // The new call's controller will handle its own island
                return;
            }
        }

        if (!isListening && !isJoined)
        {
            // Not listening or joined - end the activity if it exists
            dynamicIsland.endActivity();
            return;
        }

        if (activeCall == null)
        {
            // No call but we have an active activity - just update it
            if (dynamicIsland.isActive) dynamicIsland.updateActivity(isJoined, isListening);
            return;
        }

        var participantCount = LiveCallController.participantCount(activeCall);

        // A changed participant count ends and restarts the activity instead of updating it.
        // Example: lastParticipantCount 3, now 4 → endActivity(true), then startActivity below.
        if (dynamicIsland.isActive)
        {
            if (participantCount == dynamicIsland.lastParticipantCount)
            {
                // Just update the state
                dynamicIsland.updateActivity(isJoined, isListening);
                return;
            }
            else
            {
                // Recreate the activity
                dynamicIsland.endActivity(true);
            }
        }

        // The start date is startedAt, falling back to createdAt; no avatar image is passed.
        dynamicIsland.startActivity(CallDelegateCall.get_resolvedName(new Call(activeCall, false)), avatarImage: null, startDate: activeCall.startedAt ?? activeCall.createdAt, isJoined: isJoined, isListening: isListening, callSid: ConversationStructCall.get_audioKey(activeCall.body), participantCount: participantCount);
    }

    public void callControls(ConversationStruct call, string control, Action completion, List<Dictionary<string, string>> peopleToAdd = null, string digits = null, Action<string> failure = null)
    {
        // The sip sid key is always sent empty; the conference id, call_id and room_name keys are
        // added only when non-empty, and people_to_add and digits only when given. Example:
        // conferenceId "" → that key is omitted.
        var apiParameters = new Dictionary<string, object>
        {
            ["control"] = control,
            ["from_number"] = ConversationStructCall.get_userNumber(call) ?? "",
            ["voip_number"] = Observers.user.voip_number,
            ["twilio_call_sid"] = call.body.provider?.callSid ?? "",
            ["twilio_sip_sid"] = "",
        };
        var conferenceId = call.body.provider?.conferenceId;
        if (conferenceId != null && conferenceId.Length > 0) apiParameters["twilio_conference_sid"] = conferenceId;
        var id = call.providersId;
        if (id != null && id.Length > 0) apiParameters["call_id"] = id;
        var roomName = call.body.provider?.roomName;
        if (roomName != null && roomName.Length > 0) apiParameters["room_name"] = roomName;
        if (peopleToAdd != null) apiParameters["people_to_add"] = peopleToAdd;
        if (digits != null) apiParameters["digits"] = digits;

        // Success goes straight to completion; a failure is logged and passed to the optional
        // failure callback, so callers that pass none get no signal.
        DaltaliaAPI.manageCall(
            apiParameters,
            success: completion,
            failure: error =>
            {
                Log.print("Error: " + error);
                failure?.Invoke(error);
            });
    }

    /// Drops the monitor connection to the new call and the primary connection to any other call before connecting.
    public async Task disconnectExistingCallIfNeeded(string newCallSID)
    {
        // Drop the monitor connection to this same call before connecting to it as primary
        if (Observers.room.monitorAudioConnectedCallSID == newCallSID)
        {
            await disconnectMonitor(newCallSID);
        }

        // Only a different call's primary connection is torn down; the room and audio observers
        // are updated after LiveKit disconnects.
        var existingCallSID = Observers.room.currentAudioConnectedCallSID;
        if (existingCallSID != null && existingCallSID != newCallSID)
        {
            // Disconnect from the existing call's audio
            await LiveKit.disconnectPrimary();
            Observers.room.setPrimaryAudioConnected(existingCallSID, false);
            Observers.audio.release(AudioObserver.Intent.liveListening, existingCallSID);

            // Leave the existing call
            var existingCall = Observers.calls.activeCalls.FirstOrDefault(call => ConversationStructCall.get_audioKey(call.raw.body) == existingCallSID);
            // The server is told to leave only if the user had joined that call; the wait ends on
            // success or failure, so a failed leave doesn't block the new join.
            if (existingCall != null && existingCall.raw.body.flags?.joined == true)
            {
                var left = new TaskCompletionSource();
                callControls(existingCall.raw, "leave_call", completion: () => left.TrySetResult(), failure: _ => left.TrySetResult());
                await left.Task; // Wait for the API call to complete
            }

            // The old call's live activity ends here; the joining caller then runs
            // syncDynamicIsland for the new call.
            Observers.dynamicIsland.endActivity();
        }
    }

    public void connectToLiveKit(string roomName, string callSID, bool publish = false, Action completion = null)
    {
        // The audio claim is taken before the token request and released on both failure paths
        // (token request or connect), so it only outlives this method when the connection
        // succeeds.
        Observers.audio.claim(AudioObserver.Intent.liveListening, callSID);

        DaltaliaAPI.toggleLiveKitRoomAccess(
            roomName: roomName,
            success: (token, url) =>
            {
                // Connecting runs on the main queue, and completion runs after either outcome.
                DispatchQueue.main.async(async () =>
                {
                    try
                    {
                        await LiveKit.connectPrimary(url, token);
                        Observers.room.setPrimaryAudioConnected(callSID, true);
                        if (publish) await LiveKit.setMicrophone(true);
                    }
                    catch (Exception ex)
                    {
                        Log.print($"Failed to connect: {ex}");
                        Observers.audio.release(AudioObserver.Intent.liveListening, callSID);
                    }

                    completion?.Invoke();
                });
            },
            failure: error => DispatchQueue.main.async(() =>
            {
                Log.print("Error: " + error);
                Observers.audio.release(AudioObserver.Intent.liveListening, callSID);
                completion?.Invoke();
            }));
    }

    public void connectMonitorToLiveKit(string roomName, string callSID, Action completion = null)
    {
        // Same claim and release pattern as connectToLiveKit; a monitor on a different call is
        // dropped only once the token has arrived, and 0.3 is passed to connectMonitor.
        Observers.audio.claim(AudioObserver.Intent.liveListening, callSID);

        DaltaliaAPI.toggleLiveKitRoomAccess(
            roomName: roomName,
            success: (token, url) =>
            {
                DispatchQueue.main.async(async () =>
                {
                    try
                    {
                        await disconnectExistingMonitorIfNeeded(callSID);
                        await LiveKit.connectMonitor(url, token, 0.3);
                        Observers.room.setMonitorAudioConnected(callSID, true);
                    }
                    catch (Exception ex)
                    {
                        Log.print($"Failed to connect monitor: {ex}");
                        Observers.audio.release(AudioObserver.Intent.liveListening, callSID);
                    }

                    completion?.Invoke();
                });
            },
            failure: error => DispatchQueue.main.async(() =>
            {
                Log.print("Error: " + error);
                Observers.audio.release(AudioObserver.Intent.liveListening, callSID);
                completion?.Invoke();
            }));
    }

    /// <summary>
    /// LiveKit's disconnectMonitor takes no call id, so whichever monitor connection exists is
    /// dropped; the observer state and claim are then cleared for callSID.
    /// </summary>
    private async Task disconnectMonitor(string callSID)
    {
        await LiveKit.disconnectMonitor();
        Observers.room.setMonitorAudioConnected(callSID, false);
        Observers.audio.release(AudioObserver.Intent.liveListening, callSID);
    }

    public async Task disconnectExistingMonitorIfNeeded(string newCallSID)
    {
        var existingMonitorCallSID = Observers.room.monitorAudioConnectedCallSID;
        // A monitor already on the same call is kept; null means no monitor is connected.
        if (existingMonitorCallSID != null && existingMonitorCallSID != newCallSID)
        {
            await disconnectMonitor(existingMonitorCallSID);
        }
    }

    public async void disconnectFromLiveKit(string callSID, Action completion = null)
    {
        // Primary is checked before monitor, so if both are up for one call only the primary is
        // dropped; completion runs even when nothing was connected.
        if (Observers.room.isPrimaryAudioConnected(callSID))
        {
            await LiveKit.disconnectPrimary();
            Observers.room.setPrimaryAudioConnected(callSID, false);
            Observers.audio.release(AudioObserver.Intent.liveListening, callSID);
        }
        else if (Observers.room.isMonitorAudioConnected(callSID))
        {
            await disconnectMonitor(callSID);
        }
        completion?.Invoke();
    }

    private readonly AETimer audioMonitorTimer = new();

    /// <summary>
    /// Stops the timer first so repeated starts don't stack, then fires updateAudioLevels every
    /// 0.1.
    /// </summary>
    public void startAudioMonitoring()
    {
        stopAudioMonitoring();
        audioMonitorTimer.configure(0.1, updateAudioLevels);
        audioMonitorTimer.start();
    }

    public void stopAudioMonitoring()
    {
        audioMonitorTimer.stop();
    }

    private void updateAudioLevels()
    {
        // Without an agent audio level nothing happens; the view is updated only when vc is a
        // LiveCallViewController.
        if (LiveKit.agentAudioLevel is not { } level) return;
        (vc as LiveCallViewController)?.updateVideoForAudioLevel(level);
    }

    /// The attachments queued for the next attachment-only call message; flushed by `waitForUploadsAndSend`.
    private readonly List<ChatAttachment> voiceModeAttachments = new();

    /// <summary>
    /// importFailed shares its user message with untyped errors in importAndSendDocuments' mapping.
    /// </summary>
    private enum LiveCallAttachmentError { importFailed, uploadFailed, sendFailed }

    private sealed partial class LiveCallAttachmentException : Exception
    {
        public readonly LiveCallAttachmentError error;
        /// <summary>
        /// The enum case name becomes the exception message, while callers switch on the error
        /// field.
        /// </summary>
        public LiveCallAttachmentException(LiveCallAttachmentError error) : base(error.ToString()) => this.error = error;
    }
}
