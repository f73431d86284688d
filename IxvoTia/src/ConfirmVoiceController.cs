/*
 * Handles taps on a screen that plays back a recorded voice clip, asks the user to confirm it, and
 * submits it to create a voice clone. Each handler reads and writes flags on the view controller
 * in vc (isPlaying, isConfirmed, isSubmitting) and then calls updateUI to redraw. Submitting runs
 * as a chain of callbacks: upload the file, fetch the existing clones to pick a name, then send
 * the clone request. Each result returns to the main queue before it touches vc. All three tap
 * handlers return early while isSubmitting is set, until the chain reports success or failure.
 */
namespace IxvoTia;

public class ConfirmVoiceController
{
   public ConfirmVoiceViewController? vc;
   Acheron.AudioPlayer? audioPlayer;

   public void onPlayTapped()
   {
      if (this.vc == null || this.vc.isSubmitting) return;

      // A tap while the clip is playing acts as stop, not restart.
      if (this.vc.isPlaying)
      {
         this.stopPlayback();
         return;
      }

      // Pauses any other audio playing through the shared playback observer so the two sounds
      // don't overlap.
      var activeURL = Observers.audioPlayback.activeURL;
      if (activeURL is not null)
      {
         var state = Observers.audioPlayback.playerState(activeURL);
         if (state is not null && state.isPlaying)
         {
            Observers.audioPlayback.pause();
         }
      }

      try
      {
         // Creating the player can throw; the catch only logs, so isPlaying stays false and the UI
         // is unchanged.
         var player = new Acheron.AudioPlayer(this.vc.recordedURL);
         player.onFinished = (_) =>
         {
            this.vc?.audioPlayerDidFinishPlaying();
         };
         // Keeps the reference so that stopPlayback can stop this player later.
         audioPlayer = player;
         player.play();
         this.vc.isPlaying = true;
         this.vc.updateUI();
      }
      catch (System.Exception ex)
      {
         Acheron.Log.print($"Could not play recording: {ex}");
      }
   }

   public void onCheckboxTapped()
   {
      if (this.vc == null || this.vc.isSubmitting) return;
      this.vc.isConfirmed = !this.vc.isConfirmed;
      this.vc.updateUI();
   }

   public void onSubmitTapped()
   {
      if (this.vc == null || this.vc.isSubmitting || !this.vc.isConfirmed) return;
      if (PaywallViewController.refuseIfAccessPaused(this.vc)) return;

      // Stops the preview first so it doesn't keep playing through the upload.
      this.stopPlayback();
      this.vc.isSubmitting = true;
      this.vc.updateUI();

      // Captured now because vc may be cleared before the callbacks run.
      var selectedLanguage = this.vc.selectedLanguage;
      var onComplete = this.vc.onComplete;

      Firebase.uploadAudio(this.vc.recordedURL, (gcsPath, error) =>
      {
         // Hops to the main queue before touching vc or showing an alert.
         Acheron.DispatchQueue.main.async(() =>
         {
            if (gcsPath != null)
            {
               this.cloneVoice(gcsPath, selectedLanguage!, onComplete!);
            }
            else
            {
               Acheron.Log.print("Upload failed: " + error?.Message);
               if (this.vc != null)
               {
                  this.vc.isSubmitting = false;
                  this.vc.updateUI();
               }
               this.showError(StringAcheron.localized("Failed to upload audio. Please try again."));
            }
         });
      });
   }

   void stopPlayback()
   {
      this.audioPlayer?.stop();
      this.audioPlayer = null;
      if (this.vc == null) return;
      this.vc.isPlaying = false;
      this.vc.updateUI();
   }

   void cloneVoice(string gcsPath, string selectedLanguage, System.Action<string> onComplete)
   {
      // figure out the final voice name here
      DaltaliaAPI.fetchAllVoiceClones((existingClones) =>
      {
         // Example: with no existing clones the name is the user's name; with two it becomes "Name
         // (2)".
         string finalName = existingClones.Count == 0
            ? Observers.user.name
            : $"{Observers.user.name} ({existingClones.Count})";

         DaltaliaAPI.cloneVoice(gcsPath, finalName, Daltalia.getIsoFromLanguage(selectedLanguage),
            success: () =>
            {
               Acheron.DispatchQueue.main.async(() =>
               {
                  // The success path clears isSubmitting without calling updateUI and hands
                  // finalName to onComplete.
                  if (this.vc != null)
                  {
                     this.vc.isSubmitting = false;
                  }
                  onComplete?.Invoke(finalName);
               });
            },
            failure: () =>
            {
               Acheron.DispatchQueue.main.async(() =>
               {
                  if (this.vc != null)
                  {
                     this.vc.isSubmitting = false;
                     this.vc.updateUI();
                  }
                  this.showError(StringAcheron.localized("Failed to create voice clone. Please try again."));
               });
            });
      });
   }

   void showError(string message)
   {
      // Does nothing when vc is null, since the alert needs a controller to present from.
      if (this.vc == null) return;
      new Acheron.Alert(
            StringAcheron.localized("Error"),
            message,
            style: Acheron.Alert.Style.alert)
         .addAction(StringAcheron.localized("OK"), Acheron.Alert.ActionStyle.@default, null)
         .present(this.vc);
   }
}
