/*
 * Handles the call settings screen's actions: each toggle sends its new value through DaltaliaAPI,
 * with one callback that stores it on the cached user and another that reloads the table. open
 * pushes a CallAudioViewController for hold or background audio and turns its picks into saves.
 */
using Acheron;

namespace IxvoTia
{
    public class CallsController
    {
        public CallsViewController vc;

        public void onRecordingsToggled(bool on)
        {
            DaltaliaAPI.setRecordingEnabled(on,
                () => Observers.user.user.raw.recording_enabled = on,
                () => vc?.reloadTable());
        }

        public void onVoicemailToggled(bool on)
        {
            DaltaliaAPI.setVoicemailEnabled(on,
                () => Observers.user.user.raw.voicemail_enabled = on,
                () => vc?.reloadTable());
        }

        public void onCallbacksToggled(bool on)
        {
            DaltaliaAPI.setCallbacksEnabled(on,
                () => Observers.user.user.raw.callbacks_enabled = on,
                () => vc?.reloadTable());
        }

        public void onTypingToggled(bool on)
        {
            DaltaliaAPI.setTypingSound(on,
                () => Observers.user.user.raw.typing_sound = on,
                () => vc?.reloadTable());
        }

        /// <summary>
        /// The pick callback saves a null pick as the built-in sound; after a save it updates the
        /// cached user and the table on the main thread and reports done(true), and after a failure
        /// done(false), so the audio screen keeps or undoes its choice.
        /// </summary>
        public void open(CallAudioKind kind)
        {
            var current = kind == CallAudioKind.hold
                ? Observers.user.hold_music
                : Observers.user.background_audio;

            var audioVC = new CallAudioViewController(kind, current, inherits: false, (audio, done) =>
            {
                var chosen = audio ?? CallAudioChoice.builtIn;

                DaltaliaAPI.setCallAudio(chosen, kind, () =>
                    DispatchQueue.main.async(() =>
                    {
                        if (kind == CallAudioKind.hold) Observers.user.user.raw.hold_music = chosen;
                        else Observers.user.user.raw.background_audio = chosen;
                        vc?.reloadTable();
                        done(true);
                    }),
                    () => DispatchQueue.main.async(() => done(false)));
            });

            vc?.navigationController?.pushViewController(audioVC, true);
        }
    }
}
