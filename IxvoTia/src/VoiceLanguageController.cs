using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Windows.Media.Playback;
using Windows.Media.Core;

namespace IxvoTia;

public class VoiceLanguageController
{
  public VoiceLanguageViewController vc;

  private MediaPlayer player;
  private Uri playerURL;
  private bool isPreviewClaimed;

  private void releasePreviewClaim()
  {
    // Only a held claim is released. This makes repeated calls from teardown, pause and playback
    // end harmless.
    if (!this.isPreviewClaimed) { return; }

    this.isPreviewClaimed = false;
    Observers.audio.release(AudioObserver.Intent.recordingPlayback);
  }

  public void tearDown()
  {
    this.player?.Pause();
    this.player?.Dispose();
    this.player = null;
    this.releasePreviewClaim();
  }

  public void onOptionChanged(string option)
  {
    if (this.vc == null) { return; }

    bool newIsCustom = option == "Custom".localized;
    bool newIsLive = option == "Live".localized;

    // Reloading happens only when the tab actually changes, so re-selecting the current tab does
    // no work.
    if (newIsCustom == vc.isUsingPersonalVoice && newIsLive == vc.isUsingPremiumVoice) { return; }

    vc.isUsingPersonalVoice = newIsCustom;
    vc.isUsingPremiumVoice = newIsLive;
    // The live selection is settled only when switching to Live.
    if (newIsLive) { vc.settlePremiumSelection(); }
    vc.tableView.reloadData();
  }

  private void playVoice()
  {
    VoiceLanguageViewController page = vc;
    if (page == null) { return; }

    // Mutual exclusion: stop the assistant viewfinder if it's playing a sample.
    bool wasPlayingCall = false;
    if (Observers.audioPlayback.activeURL != null)
    {
      var state = Observers.audioPlayback.playerState(Observers.audioPlayback.activeURL);

      if (state != null && state.isPlaying)
      {
        wasPlayingCall = true;
        Observers.audioPlayback.pause();
      }
    }

    string tempSex = page.tempSex.ToLowerInvariant();
    string ethnicity = AssistantVoicePickerViewController.clipAccent(page.tempEthnicity);
    string storagePath = $"default/{tempSex}-{ethnicity}-{Daltalia.getIsoFromLanguage(page.tempLanguage)}.mp3";

    // The order of these branches matters. The custom path is assigned last, so it overrides the
    // live path, which overrides the default path built above.
    if (page.isUsingPremiumVoice)
    {
      string? liveSampleSlug = Observers.voices.liveVoice(page.selectedPremiumVoice);

      // With no live sample slug for the selected voice, the default standard-voice path is kept.
      if (liveSampleSlug != null)
      {
        storagePath = $"default/gpt-live-1/{liveSampleSlug}-{Daltalia.getIsoFromLanguage(page.tempLanguage)}.wav";
      }
    }

    if (page.isUsingPersonalVoice)
    {
      string clipProviderId = Observers.voices.voices
        .FirstOrDefault(candidate => candidate.raw.name == page.selectedCustomVoice)
        ?.raw.providerId ?? "abc";

      storagePath = Observers.user.userId + "/" + clipProviderId + "-" + Daltalia.getIsoFromLanguage(page.tempLanguage) + ".mp3";
    }

    DaltaliaAPI.signMediaURL(storagePath, resolved =>
    {
      DispatchQueue.main.async(() =>
      {
        // The signing callback can arrive after the page has closed. With no page, nothing is
        // built or played.
        VoiceLanguageViewController? current = vc;
        if (current == null) { return; }

        if (resolved != null)
        {
          // Lazily construct the player only once and keep it around.
          if (this.player == null || this.playerURL != resolved)
          {
            this.player?.Pause();
            this.player?.Dispose();

            MediaPlayer newPlayer = new MediaPlayer { Source = MediaSource.CreateFromUri(resolved), AutoPlay = false };

            newPlayer.MediaFailed += (_, args) =>
            {
              Log.print("🎵 ERROR: " + args.ErrorMessage);
              DispatchQueue.main.async(() =>
              {
                VoiceLanguageViewController? failedPage = vc;
                if (failedPage != null)
                {
                  failedPage.playButton?.stop();
                  failedPage.isPlaying = false;
                  failedPage.tableView.reloadData();
                }
                this.releasePreviewClaim();
              });
            };
            newPlayer.MediaEnded += (_, _) =>
            {
              DispatchQueue.main.async(() =>
              {
                VoiceLanguageViewController? playbackPage = vc;
                if (playbackPage == null) { return; }

                playbackPage.playButton?.stop();
                playbackPage.isPlaying = false;
                // Rewinds after the end so the next tap plays from the start instead of at the end
                // position.
                if (this.player != null) { this.player.PlaybackSession.Position = TimeSpan.Zero; }
                playbackPage.tableView.reloadData();
                // The claim is released only after the page state is updated. releasePreviewClaim
                // is guarded, so this does nothing if pause or teardown already released it.
                this.releasePreviewClaim();

                // Resume assistant call if we paused it for the playback session.
                if (wasPlayingCall)
                {
                  Uri? url = Observers.audioPlayback.activeURL;
                  if (url != null) { Observers.audioPlayback.play(url); }
                }
              });
            };

            this.player = newPlayer;
            this.playerURL = resolved;
            // A fresh player starts idle, so isPlaying is reset until Play below sets it.
            current.isPlaying = false;
          }

          // Rewind to the start if the player is already at the end — otherwise the
          // preview button looks frozen on subsequent taps.
          var session = this.player.PlaybackSession;
          if (session.NaturalDuration > TimeSpan.Zero && session.Position >= session.NaturalDuration)
          {
            session.Position = TimeSpan.Zero;
          }

          // The audio claim is taken before Play and recorded in isPreviewClaimed, so exactly one
          // release follows, from pause, end of playback or teardown.
          Observers.audio.claim(AudioObserver.Intent.recordingPlayback);
          this.isPreviewClaimed = true;
          this.player.Play();
          current.isPlaying = true;
        }
        else
        {
          current.isPlaying = false;
          current.playButton?.stop();
          current.tableView.reloadData();

          new Alert("Preview unavailable".localized, "No sample could be loaded for this voice.".localized)
            .addAction("OK".localized, Alert.ActionStyle.@default)
            .present(current);
        }
      });
    });
  }

  //called when you (or someone) clicks the play button
  public void onPlay()
  {
    playVoice();
  }

  //called when you (or someone) clicks the pause button
  public void onPause()
  {
    player?.Pause();

    if (vc != null) { vc.isPlaying = false; }
    // Pause works as a stop here: the position returns to zero, so the next play starts over.
    if (this.player != null) { this.player.PlaybackSession.Position = TimeSpan.Zero; }
    this.releasePreviewClaim();
  }

  //called from the preview cell button — persists voice selection
  public void onApplyChangesTapped()
  {
    VoiceLanguageViewController? page = vc;
    if (page == null) { return; }

    // Lock the button immediately so the user can't spam taps and fire the
    // voice update more than once per commit.
    if (page.previewCell != null)
    {
      page.previewCell.applyButton.isEnabled = false;
    }

    string languageIso = Daltalia.getIsoFromLanguage(page.tempLanguage);
    string voice = page.isUsingPersonalVoice ? page.selectedCustomVoice :
                   page.isUsingPremiumVoice ? page.selectedPremiumVoice :
                   $"{page.tempSex} {page.tempEthnicity}";

    // Use the action passed in (set by the presenting controller) to sync its own state.
    page.onAssistantVoiceChosen(voice);
    // voiceId becomes null when the voice is not found in the index.
    page.assistant.voiceId = Observers.voices.voiceRow(voice)?.raw.id;

    DaltaliaAPI.setVoice(voice, languageIso, () =>
    {
      // API callbacks are marshalled to the main queue before touching the UI or the user model.
      DispatchQueue.main.async(() =>
      {
        // Sync the local user model so code reading Observers.user.user.voice
        // sees the new value immediately.
        Observers.user.user.raw.voice = voice;
        Observers.user.user.raw.agent_language = languageIso;
        vc?.previewCell?.showAppliedState();
        // The applied state stays visible for 1.2 seconds before the cell returns to normal and
        // the table reloads.
        DispatchQueue.main.asyncAfter(1.2, () =>
        {
          vc?.previewCell?.showNormalState(() => vc?.tableView.reloadData());
        });
      });
    }, () =>
    {
      DispatchQueue.main.async(() =>
      {
        VoicePreviewCell? failedPreviewCell = vc?.previewCell;
        if (failedPreviewCell != null)
        {
          failedPreviewCell.applyButton.isEnabled = true; // restore on failure
        }
      });
    });
  }

  //tapped on the "add voice" button
  public void onAddVoiceTapped()
  {
    vc?.navigationController?.pushViewController(new RecordVoiceViewController(), true);
  }

  //called when deleting a custom voice
  public void onDeleteVoice(string name)
  {
    if (vc == null) { return; }

    new Alert(
      "Delete Custom Voice".localized,
      "Are you sure you want to delete \"%@\"?".localized.format(name)
    )
      .addAction("Cancel".localized, Alert.ActionStyle.cancel)
      .addAction("Delete".localized, Alert.ActionStyle.destructive, () =>
      {
        VoiceLanguageViewController? page = vc;
        if (page == null) { return; }

        Voice? deletedVoice = Observers.voices.voices.FirstOrDefault(voice => voice.raw.name == name);
        // An unknown name ends the action with no local or server change.
        if (deletedVoice == null) { return; }

        // Pick the replacement: prefer another custom voice so the agent keeps using a
        // custom voice after the delete. Fall back to the default voice for the current
        // sex/ethnicity if none is left.
        List<Voice> remaining = Observers.voices.voices
          .Where(voice => voice.iden != deletedVoice.iden)
          .ToList();

        // An empty name means no other custom voice remains.
        string customReplacementName = VoiceLanguageViewController.defaultCustomVoiceName(remaining);

        string replacementName = customReplacementName.Length == 0
          ? $"{page.tempSex} {page.tempEthnicity}"
          : customReplacementName;

        Voice? replacementVoice = Observers.voices.voiceRow(replacementName);
        // With no replacement row, the delete stops here, before anything local is changed.
        if (replacementVoice == null) { return; }

        // Update the local index and the UI immediately — don't wait on the server round-trip.
        Observers.voices.index.Remove(deletedVoice.iden);
        Observers.voices.onIndexLoaded();

        if (page.selectedCustomVoice == name)
        {
          // This can set an empty name when no custom voice remains, which triggers the tab
          // fallback below.
          page.selectedCustomVoice = customReplacementName;
        }

        // If no custom voices remain, fall back to the Standard tab rather than leaving
        // the user stuck on an empty Custom list.
        if (page.selectedCustomVoice.Length == 0)
        {
          page.isUsingPersonalVoice = false;
          page.voiceTabCell.radioControl.setSelectedOption("Standard".localized);
        }

        // The assistant is only re-pointed when it was using the deleted voice.
        if (page.assistant.voiceId == deletedVoice.raw.id)
        {
          page.assistant.voiceId = replacementVoice.raw.id;
          page.onAssistantVoiceChosen(replacementName);
        }

        page.tableView.reloadData();

        // The server receives both the deleted clone's id and the replacement's id.
        DaltaliaAPI.deleteVoiceClone(deletedVoice.raw.id, replacementVoice.raw.id, () =>
        {
          // Only update the user's voice if the deleted clone was the inherited voice.
          if (Observers.user.inheritedVoiceName != name) { return; }

          DaltaliaAPI.setVoice(replacementName, Observers.user.agent_language, () =>
          {
            DispatchQueue.main.async(() =>
            {
              Observers.user.user.raw.voice = replacementName;
              page.tableView.reloadData();
            });
          }, () => { });
        }, () => { });
      })
      .present(vc);
  }
}
