/*
 * Runs a screen that records a spoken introduction of at most 30 seconds into a temporary file and
 * judges the take when it stops. It also plays the take back or discards it, and saves it by
 * uploading the file and then registering the returned path. The controller owns the recorder,
 * player and timer, while the screen (vc) holds the shared flags: isRecording, isPlaying,
 * isSaving, recordedURL and the duration and voice results. Async continuations and main-queue
 * callbacks re-check vc, and the recorder's identity, before they touch that state. tearDown
 * releases the microphone claim and stops any live recorder, player or timer.
 */
using System;
using System.IO;
using Acheron;
using AlertAction = Acheron.Alert.ActionStyle;
using AlertStyle = Acheron.Alert.Style;
using AAlert = Acheron.Alert;
using String = System.String;

namespace IxvoTia;

class IntroRecordingController
{
    public IntroRecordingViewController vc;

    AudioRecorder audioRecorder;
    AudioPlayer audioPlayer;
    AETimer timer;

    /// <summary>
    /// peakPower starts at -160 so that the first polled average power replaces it. A take counts
    /// as voiced only if the highest average seen while recording is above -40.
    /// </summary>
    const double voiceThreshold = -40;
    const double maximumDuration = 30;
    double peakPower = -160;

    public void primeAudioSession ()
    {
        // While a VoIP call is active, the audio session is left as the call configured it.
        if (Observers.voip.isActive)
            return;

        Observers.audio.claim (AudioObserver.Intent.microphoneRecording);
        Observers.audio.reassert ();
    }

    public void onRecordTapped ()
    {
        if (vc == null || vc.isSaving)
            return;

        // Once a draft exists, the record button plays or stops that draft. A new take needs Redo,
        // which clears recordedURL.
        if (vc.recordedURL != null) {
            togglePlayback ();
            return;
        }

        if (vc.isRecording)
            stopRecording ();
        else
            startRecording ();
    }

    public void onRedoTapped ()
    {
        stopPlayback ();
        removeDraft ();
        if (vc == null)
            return;

        vc.recordedDuration = 0;
        vc.currentRecordingTime = 0;
        vc.didDetectVoice = false;
        vc.hasDurationError = false;
        vc.hideWarning ();
        vc.updateUI ();
    }

    public void onSaveTapped ()
    {
        var vc = this.vc;
        // Saving needs a file, a duration the policy accepts, heard voice and no save in progress.
        // Any failed check makes the tap do nothing.
        if (vc?.recordedURL is not {} url ||
            !IntroRecordingDurationPolicy.accepts (vc.recordedDuration) ||
            vc.hasDurationError ||
            !vc.didDetectVoice ||
            vc.isSaving)
            return;
        if (PaywallViewController.refuseIfAccessPaused (vc))
            return;

        stopPlayback ();
        vc.isSaving = true;
        vc.hideWarning ();
        vc.updateUI ();

        // Saving has two stages: the upload yields a storage path, and the API then stores a
        // record for that path. Both callbacks move to the main queue before they touch vc.
        Firebase.uploadIntroRecording (url, vc.recordingScope, (path, error) => {
            DispatchQueue.main.async (() => {
                if (this.vc == null)
                    return;

                if (path is null)
                    failSave ("Failed to upload your introduction. Please try again.".localized, error?.Message ?? "");
                else
                    DaltaliaAPI.saveIntroRecording (path, recording => {
                                                     DispatchQueue.main.async (() => saveRecording (recording));}, reason => {
                                                     DispatchQueue.main.async (() => {
                                                         // The server rejects a take as too long through a
                                                         // duration warning, not an alert. The draft stays,
                                                         // so the user can redo it.
                                                         if (IntroRecordingDurationPolicy.identifiesTooLongError (reason)) {
                                                             failDurationSave (reason);
                                                             return;
                                                         }
                                                         failSave ("Failed to save your introduction. Please try again.".localized, reason);
                                                     });}, this.vc.recordingScope);
            });
        });
    }

    public string formatTime (double duration)
    {
        // The value is floored, then clamped to 0..30. For example, 12.7 gives "0:12", and 41 is
        // capped to 30, giving "0:30".
        var seconds = Math.Max (0, Math.Min ((int)Math.Floor (duration), (int)maximumDuration));
        return "%d:%02d".format (seconds / 60, seconds % 60);
    }

    async void startRecording ()
    {
        if (vc == null || vc.view.XamlRoot == null)
            return;

        if (Observers.audio.hasLiveAudio) {
            vc.showWarning ("You're on a call right now. End it to record your introduction.".localized);
            return;
        }

        primeAudioSession ();
        Observers.inlineAudio.pause ();
        removeDraft ();
        // Each take gets a new unique file name in the temp directory.
        var recorder = new AudioRecorder (System.IO.Path.Combine (Path.GetTempPath (), $"daltalia-introduction-{StringAcheron.uuid ()}.m4a"));
        audioRecorder = recorder;
        bool didStart;
        try {
            didStart = await recorder.record ();
        }
        catch (Exception ex) {
            Log.print ($"Could not start introduction recording: {ex}");
            didStart = false;
        }
        // If stopRecording or another start changed audioRecorder during the await, this start is
        // abandoned.
        if (vc == null || audioRecorder != recorder)
            return;

        if (!didStart) {
            audioRecorder = null;
            Observers.audio.release (AudioObserver.Intent.microphoneRecording);
            if (recorder.accessDenied)
                showMicrophoneDeniedAlert ();
            else
                vc.showWarning ("Could not start recording. Please try again.".localized);
            return;
        }

        peakPower = -160;
        vc.recordedDuration = 0;
        vc.currentRecordingTime = 0;
        vc.didDetectVoice = false;
        vc.hasDurationError = false;
        vc.isRecording = true;
        vc.hideWarning ();

        var clock = new AETimer ();
        // Every 0.1 s the tick raises peakPower, updates the shown time and stops the take at 30
        // s. It reads audioRecorder fresh each time, so it does nothing once the field is cleared.
        clock.configure (0.1, () => {
            var recorder = audioRecorder;
            if (recorder == null)
                return;

            peakPower = Math.Max (peakPower, recorder.averagePower);
            if (vc != null)
                vc.currentRecordingTime = Math.Min (recorder.currentTime, maximumDuration);
            if (recorder.currentTime >= maximumDuration) {
                stopRecording ();
                return;
            }
            vc?.updateUI ();
        });
        timer = clock;
        clock.start ();
        vc.updateUI ();
    }

    async void stopRecording ()
    {
        if (vc == null || audioRecorder is not {} recorder)
            return;

        // The duration is read before the field is cleared and before stop is awaited.
        var duration = recorder.currentTime;
        // Clearing the field first makes pending timer ticks and repeated stop calls return early.
        audioRecorder = null;
        timer?.stop ();
        timer = null;
        vc.isRecording = false;
        await recorder.stop ();

        if (vc == null)
            return;
        vc.recordedDuration = duration;
        vc.currentRecordingTime = Math.Min (duration, maximumDuration);
        vc.recordedURL = recorder.path;
        vc.didDetectVoice = peakPower > voiceThreshold;
        // A duration error takes precedence over the silence warning, and only one of them is
        // shown.
        vc.hasDurationError = !IntroRecordingDurationPolicy.accepts (duration);
        if (vc.hasDurationError)
            vc.showWarning (IntroRecordingDurationPolicy.tooLongMessage);
        else if (!vc.didDetectVoice)
            vc.showWarning ("We couldn't hear you – check your microphone and try again.".localized);
        else
            vc.hideWarning ();
        vc.updateUI ();
    }

    void togglePlayback ()
    {
        var path = vc?.recordedURL;
        if (path == null)
            return;

        if (vc.isPlaying) {
            stopPlayback ();
            return;
        }

        try {
            var player = new AudioPlayer (path);
            // The finish callback goes through vc, so the screen resets its own playing state.
            player.onFinished = _ => vc?.audioPlayerDidFinishPlaying ();
            audioPlayer = player;
            player.play ();
            vc.isPlaying = true;
            vc.updateUI ();
        }
        catch (Exception) {
            vc.showWarning ("Could not play the recording. Please try again.".localized);
        }
    }

    void stopPlayback ()
    {
        audioPlayer?.stop ();
        audioPlayer = null;
        if (vc == null)
            return;

        vc.isPlaying = false;
        vc.updateUI ();
    }

    void removeDraft ()
    {
        var path = vc?.recordedURL;
        if (path == null)
            return;

        try {
            // File.Delete does not throw for a missing file. An IOException is ignored, and the
            // path is cleared either way.
            File.Delete (path);
        }
        catch (IOException) {
        }
        vc.recordedURL = null;
    }

    void showMicrophoneDeniedAlert ()
    {
        if (vc == null)
            return;

        new AAlert ("Microphone Access".localized, "To record your introduction, Daltalia needs access to your microphone. Tap Settings and turn on Microphone.".localized, AlertStyle.alert)
            .addAction ("Cancel".localized, AlertAction.cancel)
            .addAction ("Settings".localized, AlertAction.@default, () => {
                    ApplicationDaltalia.openAppSettings (AppSettingsTarget.microphone);
                })
            .present (vc);
    }

    void saveRecording (IntroRecording recording)
    {
        var vc = this.vc;
        if (vc == null)
            return;

        // The screen decides whether the returned recording is usable. If it is not, the save is
        // reported as failed.
        if (!vc.didSave (recording)) {
            failSave ("The saved introduction was invalid. Please try again.".localized, "Missing recording metadata");
            return;
        }

        vc.isSaving = false;
        // After a successful save the local draft file is deleted before the screen is popped.
        tearDown (removeDraft: true);
        vc.navigationController?.popViewController (true);
    }

    void failSave (string message, string detail)
    {
        if (vc == null)
            return;

        Log.print ($"Introduction recording save failed: {detail}");
        vc.isSaving = false;
        vc.updateUI ();
        new AAlert ("Error".localized, message, AlertStyle.alert)
            .addAction ("OK".localized, AlertAction.@default)
            .present (vc);
    }

    void failDurationSave (string detail)
    {
        if (vc == null)
            return;

        Log.print ($"Introduction recording duration rejected: {detail}");
        vc.isSaving = false;
        vc.hasDurationError = true;
        vc.showWarning (IntroRecordingDurationPolicy.tooLongMessage);
        vc.updateUI ();
    }

    // Release every platform input claim held by this flow.
    public void tearDown (bool removeDraft)
    {
        // stopRecording clears the recorder and timer before its first await, so the steps below
        // see them already cleared.
        if (vc?.isRecording == true)
            stopRecording ();
        stopPlayback ();
        timer?.stop ();
        timer = null;
        if (removeDraft)
            this.removeDraft ();

        // This runs on every teardown, whether or not a recording took place.
        Observers.audio.release (AudioObserver.Intent.microphoneRecording);
    }
}
