/*
 * Handles the call detail screen's audio playback, transcript seeking, sharing and schedule edits
 * for the call held by vc. The recording path is signed into a URL asynchronously; until
 * resolvedRecordingURL is set, every playback action returns early. A playersFlow subscription
 * passes that URL's player state to the audio controls until teardown cancels the scope. Seek,
 * skip and pause actions also clear the current row in the summary and transcript tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;
using Windows.Foundation;

namespace IxvoTia;

public class CallController : AudioControlsDelegate {
    /// <summary>
    /// Must be assigned before any method runs, since call reads vc.call and the subscription
    /// updates vc.
    /// </summary>
    public CallViewController vc = null!;

    private AudioPlaybackObserver audioManager => Observers.audioPlayback;
    private CallDelegate? call => vc.call;
    public Uri? resolvedRecordingURL { get; private set; }
    private readonly Scope scope = new Scope();

    public CallController() {
        Observers.audioPlayback.playersFlow.sink(scope, players => {
            // Ignores updates until the URL is resolved, and ignores state for any other URL.
            if (resolvedRecordingURL is not { } url || players.GetValueOrDefault(url) is not { } playerState) return;
            vc.audioControls.update(playerState);
        });
    }

    public void teardown() {
        scope.cancel();
    }

    public void loadAudioMetadata() {
        // A missing or empty recording path leaves the URL unset; a null signed URL is also
        // ignored, on the main queue.
        if (call?.recording is not { Length: > 0 } recording) return;
        DaltaliaAPI.signMediaURL(recording, url => {
            DispatchQueue.main.async(() => {
                if (url == null) return;
                resolvedRecordingURL = url;
                audioManager.prepare(url);
            });
        });
    }

    /// <summary>
    /// Applies only to schedules; stops if access is paused or vc refuses to begin an edit, and
    /// sends success or failure back to vc on the main queue, giving the instruction back on
    /// failure.
    /// </summary>
    public void onScheduleInstruction(string instruction) {
        if (call is not Schedule schedule) return;
        if (PaywallViewController.refuseIfAccessPaused(vc)) return;
        if (!vc.beginScheduleEdit()) return;

        DaltaliaAPI.editScheduledCall(schedule.raw.id, instruction, response => {
            DispatchQueue.main.async(() => vc.finishScheduleEdit(response));
        }, _ => {
            DispatchQueue.main.async(() => vc.failScheduleEdit(instruction));
        });
    }

    public void onTranscriptLineTapped(int snippetIndex, List<double> timeRange, Action finished) {
        // Needs both a start and an end value; negatives are clamped to 0, so [-0.5, 3.2] plays
        // from 0 to 3.2.
        if (timeRange.Count < 2) return;
        if (call == null || resolvedRecordingURL is not { } url) return;

        var start = Math.Max(0, timeRange[0]);
        var end = Math.Max(0, timeRange[1]);
        Observers.audioPlayback.playSegment(url, start, end, call.call_id ?? "", snippetIndex, (_, _) => finished());
    }

    public void onShareTapped() {
        if ((call as Call)?.raw is not { } raw) return;
        var vc = new ShareViewController(raw, null, null);
        this.vc.navigationController?.pushViewController(vc, true);
    }

    public void onPlayTapped() {
        if (resolvedRecordingURL is not { } url) return;
        if (audioManager.playerState(url) is { isPlaying: true }) {
            audioManager.pause(url);
            vc.summaryTableView.deselectCurrentRow();
            vc.transcriptTableView.deselectCurrentRow();
        } else {
            audioManager.play(url);
        }
    }

    public void onBack10sTapped() {
        if (resolvedRecordingURL is not { } url) return;
        // Makes this recording the active player so the skip acts on it.
        audioManager.activeURL = url;
        audioManager.skipBackward10();
        vc.summaryTableView.deselectCurrentRow();
        vc.transcriptTableView.deselectCurrentRow();
    }

    public void onAhead10sTapped() {
        if (resolvedRecordingURL is not { } url) return;
        audioManager.activeURL = url;
        audioManager.skipForward10();
        vc.summaryTableView.deselectCurrentRow();
        vc.transcriptTableView.deselectCurrentRow();
    }

    public void onSliderReleased(double value) {
        if (resolvedRecordingURL is not { } url) return;
        if (audioManager.playerState(url) is not { } playerState) return;

        // The slider value is a fraction of the duration: 0.25 on a 120 s recording seeks to 30 s.
        var seconds = value * playerState.duration;
        audioManager.seek(url, seconds);
        vc.summaryTableView.deselectCurrentRow();
        vc.transcriptTableView.deselectCurrentRow();
    }
}
