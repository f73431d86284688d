/*
 * Runs VOIP activation and deactivation one at a time through a small queue. activate and
 * deactivate only enqueue an Op. enqueue drops requests that cancel out, repeat, or have nothing
 * to do, and processNext starts the head of the queue only when currentOp is empty. Each started
 * op runs an async chain (a server request, then a LiveKit connect or disconnect) that must end in
 * complete(); complete() clears currentOp and starts the next queued op. The active SID, id and
 * room name are shared with Observers.room.self_call_sid and the audio claims. Merge joins and
 * unexpected disconnects bypass the queue but back off while an op is running.
 */
using Acheron;

namespace IxvoTia;

/// <summary>
/// Final gate before VOIP connection. Guarantees only ONE operation (activate or deactivate)
/// runs at a time. Opposite ops are cancelled; rapid duplicates are collapsed.
/// </summary>
public class VOIPObserver
{
    private enum Op { activate, deactivate }

    /// <summary>
    /// Pending ops, started in FIFO order. enqueue checks Contains before adding, so the queue
    /// holds at most one of each Op.
    /// </summary>
    private readonly List<Op> queue = new();
    /// <summary>
    /// Restarted when an op starts and read only by complete() to log how long the op took.
    /// </summary>
    private readonly System.Diagnostics.Stopwatch opTimer = new();
    /// <summary>
    /// Non-null from processNext until complete(). Every other entry point checks it to avoid
    /// touching LiveKit mid-operation.
    /// </summary>
    private Op? currentOp = null;

    public bool isMuted = false;
    public string? activeCallSID { get; private set; }
    public string? activeCallId { get; private set; }
    public string? activeRoomName { get; private set; }

    /// <summary>
    /// True once activeCallSID is set. That happens after a successful connect, or when activation
    /// is cut short by a queued deactivate so that the deactivate can hang the call up.
    /// </summary>
    public bool isActive => activeCallSID != null;

    public void presentLiveCall(AEViewController from)
    {
        // Does nothing when rootShell is null.
        Daltalia.rootShell?.presentLiveCall(LiveCallContext.voip);
    }

    public void activate() => enqueue(Op.activate);
    public void deactivate() => enqueue(Op.deactivate);

    // Disconnects our current LiveKit/self-call leg to make room for the merge,
    // then asks the API for access to the target room and joins it.
    public void handleMergeJoin(string targetRoom, string targetCallSID, string targetCallId)
    {
        // An empty room name ignores the request without ending anything.
        if (targetRoom.Length == 0) return;
        // The merge request is not queued or stored; it returns with no record of the request.
        if (currentOp.HasValue)
        {
            Acheron.Log.print($"VOIPObserver: handleMergeJoin deferred — op {currentOp} in flight");
            return;
        }

        // If we currently have a self-call / LiveKit leg, end it via API then disconnect
        var sourceSID = activeCallSID ?? Observers.room.self_call_sid;
        // Falls back to the committed self-call SID when no VOIP leg is active; an empty SID means
        // there is no leg to end on the server.
        if (sourceSID.Length > 0)
        {
            // A matching conversation record gives end_call the conference, call id and room name.
            // Otherwise the string overload uses the currently tracked id and room, which are
            // still set because clearing happens later in disconnectAndJoin.
            var existing = Observers.calls.activeCalls.FirstOrDefault(c => c.raw.body.provider?.callSid == sourceSID)?.raw;
            if (existing is not null)
                endCallViaAPI(existing);
            else
                endCallViaAPI(sourceSID);
        }

        // end_call is sent without waiting for its reply. The local LiveKit leg is then dropped
        // before the target room is joined, because both use the primary connection.
        async void disconnectAndJoin()
        {
            await LiveKit.disconnectPrimary();
            activeCallSID = null;       // forget the old VOIP leg without dispatching to server
            activeCallId = null;
            activeRoomName = null;
            if (sourceSID.Length > 0) Observers.room.setPrimaryAudioConnected(sourceSID, false);
            Observers.room.self_call_sid = "";
            // The VOIP audio claim is released before claiming live listening for the target SID.
            Observers.audio.release(AudioObserver.Intent.voipCall);
            Observers.dynamicIsland.endActivity(false);

            Observers.audio.claim(AudioObserver.Intent.liveListening, targetCallSID);
            // The token callback hops to the main queue before connecting, so the room and audio
            // updates run there.
            DaltaliaAPI.toggleLiveKitRoomAccess(targetRoom,
                (token, url) => DispatchQueue.main.async(async () =>
                {
                    try
                    {
                        await LiveKit.connectPrimary(url, token);
                        // Order: connect, mark the target audio connected, then enable the
                        // microphone.
                        Observers.room.setPrimaryAudioConnected(targetCallSID, true);
                        await LiveKit.setMicrophone(true);
                    }
                    catch (Exception ex)
                    {
                        Acheron.Log.print("VOIPObserver: merge join failed to connect: " + ex.Message);
                        // A failure rolls back only the live-listening claim. The old leg's state
                        // was already cleared above and is not restored.
                        Observers.audio.release(AudioObserver.Intent.liveListening, targetCallSID);
                        return;
                    }
                    // The join_call control is sent only after the connection and microphone steps
                    // succeed.
                    sendJoinControl(targetCallSID, targetCallId, targetRoom);
                }),
                (error) => {
                    Acheron.Log.print("VOIPObserver: merge join token error: " + error);
                    Observers.audio.release(AudioObserver.Intent.liveListening, targetCallSID);
                }
            );
        }
        disconnectAndJoin();
    }

    private void sendJoinControl(string targetCallSID, string targetCallId, string targetRoom)
    {
        var payload = new Dictionary<string, object>
        {
            { "control", "join_call" },
            { "voip_number", Observers.user.voip_number },
            { "twilio_call_sid", targetCallSID },
            { "room_name", targetRoom },
        };

        ConversationStruct? call = null;
        // Finds the call by audioKey here, whereas the end_call paths match on provider callSid.
        if (targetCallSID.Length > 0)
            call = Observers.calls.activeCalls.FirstOrDefault(c => c.raw.body.audioKey == targetCallSID)?.raw;
        if (call is not null)
        {
            payload["from_number"]        = call.userNumber ?? "";
            payload["twilio_sip_sid"]     = "";
            var conf = call.body.provider?.conferenceId;
            if (conf is not null && conf.Length > 0) payload["twilio_conference_sid"] = conf;
            var cid = call.providersId;
            // Without a matching record, only a non-empty targetCallId is added, with no
            // conference or from_number.
            if (cid is not null && cid.Length > 0)   payload["call_id"]               = cid;
        }
        else if (targetCallId.Length > 0)
            payload["call_id"] = targetCallId;

        // Fire-and-forget; failures are only logged.
        DaltaliaAPI.manageCall(payload,
            () => { },
            (error) => { Acheron.Log.print("VOIPObserver: join_call control failed: " + error); });
    }

    // Called when LiveKit reports the primary room disconnected; clears the
    // active call state unless an operation is in flight.
    public void handleUnexpectedDisconnect()
    {
        // Skipped while an op is running, since that op's own completion sets the state, and
        // skipped when nothing is active. The SID and room link are left to whoever reported the
        // disconnect.
        if (currentOp.HasValue || activeCallSID == null) return;
        activeCallSID  = null;
        activeCallId   = null;
        activeRoomName = null;
        Observers.audio.release(AudioObserver.Intent.voipCall);
        Observers.dynamicIsland.endActivity(false);
    }

    private void enqueue(Op op)
    {
        Acheron.Log.print($"VOIPObserver.enqueue({op}) | currentOp={currentOp} activeCallSID={activeCallSID} queue=[{string.Join(", ", queue)}]");

        // Cancel opposite operation if it's still waiting in the queue (not yet started)
        var opposite = op == Op.activate ? Op.deactivate : Op.activate;
        // Only when idle: a waiting opposite op is removed and the new request is discarded too,
        // so the two cancel out. Example: queue [deactivate] and activate arrives, which leaves
        // the queue empty. While an op is running, the opposite is queued instead.
        if (currentOp is null)
        {
            var oppIdx = queue.LastIndexOf(opposite);
            if (oppIdx >= 0)
            {
                Acheron.Log.print($"VOIPObserver: DROPPED – cancelled opposite in queue");
                queue.RemoveAt(oppIdx);
                return;
            }
        }

        // Drop exact duplicates already in flight
        if (currentOp == op) { Acheron.Log.print($"VOIPObserver: DROPPED – currentOp already {op}"); return; }

        // Activate: drop if already active (no in-flight op)
        if (op == Op.activate && activeCallSID is not null && currentOp is null) { Acheron.Log.print($"VOIPObserver: DROPPED – already active ({activeCallSID})"); return; }

        // Deactivate: drop only if there is genuinely nothing to clean up
        // (no active VOIP call AND no committed self-call SID from a merge)
        if (op == Op.deactivate && activeCallSID is null && currentOp is null
            && Observers.room.self_call_sid.Length == 0)
        { Acheron.Log.print($"VOIPObserver: DROPPED – already inactive"); return; }

        // Drop if already queued for exact same op type
        if (queue.Contains(op)) { Acheron.Log.print($"VOIPObserver: DROPPED – already queued"); return; }

        // Reached only when no drop rule fired. Example: activate is running and deactivate
        // arrives. currentOp differs from op, and the inactive check does not apply because an op
        // is in flight, so deactivate is appended and waits.
        queue.Add(op);
        // Returns at once if an op is already running.
        processNext();
    }

    private void processNext()
    {
        if (currentOp != null || queue.Count == 0) return;
        var next = queue[0];
        queue.RemoveAt(0);
        // Set before execution so that any enqueue triggered during the op sees it as busy.
        currentOp = next;
        opTimer.Restart();
        Log.print($"VOIPObserver: ▶ {next}");

        switch (next)
        {
            case Op.activate: executeActivation(); break;
            case Op.deactivate: executeDeactivation(); break;
        }
    }

    private void complete()
    {
        Log.print($"VOIPObserver: ✓ {currentOp} finished in {opTimer.Elapsed.TotalSeconds:F2}s");
        currentOp = null;
        processNext();
    }

    // ── Activation ───────────────────────────────────────────────────────────

    private void executeActivation()
    {
        // A self-call: both from and to are the user's own VOIP number.
        var payload = new Dictionary<string, object>
        {
            { "from_number",   Observers.user.voip_number },
            { "to_number",     Observers.user.voip_number },
            { "direction",     "outbound"                 },
            { "timezone",      TimeZoneInfo.Local.identifier },
            { "assistant_id",  Daltalia.currentAssistantId ?? "" },
        };

        // A failed request completes the op with no state change.
        DaltaliaAPI.voipCall(payload,
            payload => handleActivationResponse(payload),
            (error) =>
            {
                Acheron.Log.print($"VOIPObserver: Error activating call: {error}");
                complete();
            });
    }

    private void handleActivationResponse(Dictionary<string, object> payload)
    {
        if (currentOp != Op.activate) { complete(); return; }

        // If any of the four fields is missing, the op completes with nothing stored. room_name is
        // optional.
        if (payload.@string("call_id") is not string callId ||
            payload.@string("twilio_call_sid") is not string twilioCallSid ||
            payload.@string("token") is not string token ||
            payload.@string("url") is not string url)
        { complete(); return; }

        activeCallId = callId;
        activeRoomName = payload.@string("room_name");
        Log.print($"VOIPObserver: Call initiated: {callId}");

        // User actively engaged dialing — drop DeltaPoller into burst mode so server
        // state changes appear quickly.
        Daltalia.deltaPoller.burstOn();

        // Cancel-in-flight guard: if a deactivate was queued while the create network
        // call was outstanding, honor the user's later intent by NOT connecting — and
        // record activeCallSID so the queued deactivation hangs the call up.
        if (queue.Contains(Op.deactivate))
        {
            Acheron.Log.print($"VOIPObserver: deactivate already queued — skipping connect");
            // Neither self_call_sid nor an audio claim is set on this path. executeDeactivation
            // takes the SID from activeCallSID to send end_call.
            activeCallSID = twilioCallSid;
            complete();
            return;
        }

        // Committed before connecting so that deactivation and merges can find the leg while
        // activeCallSID is still unset.
        Observers.room.self_call_sid = twilioCallSid;
        Observers.audio.claim(AudioObserver.Intent.voipCall, twilioCallSid);

        async void connect()
        {
            try
            {
                // Order: connect, enable the microphone, mark the audio connected. activeCallSID
                // is set only afterwards, on the main queue, together with complete().
                await LiveKit.connectPrimary(url, token);
                await LiveKit.setMicrophone(true);
                Observers.room.setPrimaryAudioConnected(twilioCallSid, true);
                DispatchQueue.main.async(() =>
                {
                    activeCallSID = twilioCallSid;
                    isMuted = false;
                    complete();
                });
            }
            catch (Exception ex)
            {
                Acheron.Log.print($"VOIPObserver: Failed to connect: {ex.Message}");
                // The call created on the server is ended before the partial LiveKit connection is
                // dropped. activeCallId and activeRoomName stay as set above.
                endCallViaAPI(twilioCallSid);
                await LiveKit.disconnectPrimary();
                DispatchQueue.main.async(() =>
                {
                    Observers.room.self_call_sid = "";
                    Observers.audio.release(AudioObserver.Intent.voipCall);
                    complete();
                });
            }
        }
        connect();
    }

    // ── Deactivation ─────────────────────────────────────────────────────────

    private void executeDeactivation()
    {
        // The live activity is ended first, before any network or LiveKit work.
        Observers.dynamicIsland.endActivity(false);

        // Uses the same SID fallback as handleMergeJoin, so a leg committed to self_call_sid is
        // still hung up when activeCallSID is unset.
        var callSID = activeCallSID ?? Observers.room.self_call_sid;
        if (callSID.Length > 0)
        {
            var call = Observers.calls.activeCalls.FirstOrDefault(c => c.raw.body.provider?.callSid == callSID)?.raw;
            if (call is not null) endCallViaAPI(call);
            else endCallViaAPI(callSID);
        }

        // With no SID, or with no audio connected for it, there is no LiveKit leg to drop. State
        // is cleared synchronously and the op completes without releasing the VOIP audio claim.
        if (callSID.Length == 0 || !Observers.room.isAudioConnected(callSID))
        {
            activeCallSID = null;
            activeCallId = null;
            activeRoomName = null;
            Observers.room.self_call_sid = "";
            complete();
            return;
        }

        async void disconnect()
        {
            // State is cleared and complete() runs only after LiveKit reports the disconnect, on
            // the main queue.
            await LiveKit.disconnectPrimary();
            DispatchQueue.main.async(() =>
            {
                activeCallSID = null;
                activeCallId = null;
                activeRoomName = null;
                Observers.room.setPrimaryAudioConnected(callSID, false);
                Observers.room.self_call_sid = "";
                Observers.audio.release(AudioObserver.Intent.voipCall);
                complete();
            });
        }
        disconnect();
    }

    // ── Shared API calls ──────────────────────────────────────────────────────

    private void endCallViaAPI(ConversationStruct call)
    {
        // Builds the payload from the conversation record itself: its number, SID and, when
        // non-empty, its conference, call id and room name.
        var payload = new Dictionary<string, object>
        {
            { "control",             "end_call" },
            { "from_number",         call.userNumber ?? "" },
            { "voip_number",         Observers.user.voip_number },
            { "twilio_call_sid",     call.body.provider?.callSid ?? "" },
            { "twilio_sip_sid",      "" },
        };

        var conference = call.body.provider?.conferenceId;
        if (conference is not null && conference.Length > 0)
            payload["twilio_conference_sid"] = conference;

        var callId = call.providersId;
        if (callId is not null && callId.Length > 0)
            payload["call_id"] = callId;

        var roomName = call.body.provider?.roomName;
        if (roomName is not null && roomName.Length > 0)
            payload["room_name"] = roomName;

        DaltaliaAPI.manageCall(payload,
            () => { },
            (error) => { Acheron.Log.print($"VOIPObserver: Error ending call: {error}"); });
    }

    private void endCallViaAPI(string callSID)
    {
        // Used when no conversation record matches. from_number is the user's own VOIP number.
        var payload = new Dictionary<string, object>
        {
            { "control",         "end_call" },
            { "from_number",     Observers.user.voip_number },
            { "voip_number",     Observers.user.voip_number },
            { "twilio_call_sid", callSID },
            { "twilio_sip_sid",  "" },
        };
        // call_id and room_name come from the tracked active call, not from callSID, and are added
        // only when non-empty.
        if (activeCallId is not null && activeCallId.Length > 0) payload["call_id"] = activeCallId;
        if (activeRoomName is not null && activeRoomName.Length > 0) payload["room_name"] = activeRoomName;

        DaltaliaAPI.manageCall(payload,
            () => { },
            (error) => { Acheron.Log.print($"VOIPObserver: Error ending call: {error}"); });
    }
}
