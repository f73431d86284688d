using Acheron;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

/// Tracks which audio usage intents are currently claimed; the highest active intent is the one in charge.
public class AudioObserver
{
    public enum Intent
    {
        /// <summary>
        /// Order matters: highestIntent takes the maximum, so a later member outranks an earlier
        /// one, and voipCall outranks all.
        /// </summary>
        idle, pictureInPicture, sharePreview, recordingPlayback, dictation, microphoneRecording, liveListening, voipCall
    }

    public bool isActive
    {
        get { return highestIntent != Intent.idle; }
    }

    /// True while a call holds any live-audio claim (call voice or a live listen).
    public bool hasLiveAudio
    {
        get { return activeIntents.Contains(Intent.voipCall) || activeIntents.Contains(Intent.liveListening); }
    }

    /// The full set of currently-claimed intents.
    public IReadOnlySet<Intent> activeIntents
    {
        get { return _activeIntents; }
    }

    /// The call SIDs this device is listening in on.
    public IReadOnlySet<string> listeningCallSIDs
    {
        get { return _listeningCallSIDs; }
    }

    public Intent highestIntent
    {
        // An empty set would make Max throw, so idle is returned instead.
        get { return _activeIntents.Count > 0 ? _activeIntents.Max() : Intent.idle; }
    }

    /// The VOIP call's SID while one is active.
    public string? voipCallSID { get; private set; }

    private readonly HashSet<Intent> _activeIntents = new HashSet<Intent>();

    private readonly HashSet<string> _listeningCallSIDs = new HashSet<string>();

    /// Adds or updates an Intent. Caller may set an Intent multiple times to update metadata.
    public void claim(Intent intent, string? callSID = null)
    {
        _activeIntents.Add(intent);
        // A voipCall claim without an SID leaves any earlier SID in place.
        if (intent == Intent.voipCall && callSID != null)
        {
            voipCallSID = callSID;
        }

        // A liveListening claim without an SID sets the intent but records no call, so the first
        // release of that intent clears it.
        if (intent == Intent.liveListening && callSID != null)
        {
            _listeningCallSIDs.Add(callSID);
        }
    }

    /// Removes an Intent. Caller may release an Intent multiple times.
    /// A live-listening claim stays until no listened-to call remains.
    public void release(Intent intent, string? callSID = null)
    {
        // Live listening is skipped here because its claim is dropped only once the set of
        // listened calls is empty.
        if (intent != Intent.liveListening)
        {
            _activeIntents.Remove(intent);
        }

        if (intent == Intent.voipCall)
        {
            voipCallSID = null;
        }

        if (intent == Intent.liveListening)
        {
            if (callSID != null)
            {
                _listeningCallSIDs.Remove(callSID);
            }
            else
            {
                // Releasing live listening without an SID clears every listened call, and the
                // claim with them.
                _listeningCallSIDs.Clear();
            }

            if (_listeningCallSIDs.Count == 0)
            {
                _activeIntents.Remove(intent);
            }
        }
    }

    /// Intentionally a no-op on this platform.
    public void reassert() { }

    /// Intentionally a no-op on this platform.
    public void ensureIdleSession() { }
}
