using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Acheron;
using static Acheron.AttributesAcheron;

namespace IxvoTia;

/// <summary>
/// WhatsApp voice calls of the linked account, carried by the WhatsApp Web page of the session. Outbound calls are placed
/// over the bridge; incoming calls are screened with the service, which answers, rejects or lets them ring. Once a call
/// connects, the page joins the call's room and PCM is routed between the WhatsApp call and the room.
/// </summary>
public sealed class WhatsAppCalls
{
    public static readonly WhatsAppCalls shared = new WhatsAppCalls();

    private static readonly Regex phone = new Regex("^\\+[0-9]{6,15}$");

    /// <summary>The live call's identity and where to render it; one call per app.</summary>
    private sealed record Call(
        string conversationId,
        string whatsAppCallId,
        string sessionId,
        Dictionary<string, object> identity,
        string url,
        string token,
        bool outbound,
        bool joined = false);

    private Call call;
    private CancellationTokenSource watcher;
    private readonly HashSet<string> pendingIncoming = new HashSet<string>();

    public bool hasCall => call != null;

    /// <summary>
    /// Place an outbound WhatsApp call, or run a control ("end" / "add") on the live call.
    /// </summary>
    /// <param name="arguments">recipient (phone) to call; or call_id plus control ("end" / "add", add carrying the added phone)</param>
    public async Task<Dictionary<string, object>> place(
        Dictionary<string, object> arguments, string sessionId, Dictionary<string, object> identity)
    {
        // A control ("end" / "add") is checked before any recipient validation, so a control
        // request needs only call_id and never starts a new call.
        var control = AttributesAcheron.@string(arguments, "control");
        if (control != null) {
            return await perform(control, arguments, sessionId);
        }
        var recipient = AttributesAcheron.@string(arguments, "recipient");
        if (recipient == null || !phone.IsMatch(recipient)) {
            throw new Failure(Failure.Kind.invalid);
        }
        var conversationId = AttributesAcheron.@string(arguments, "call_id");
        if (conversationId == null || !Guid.TryParse(conversationId, out _)) {
            throw new Failure(Failure.Kind.invalid);
        }
        var url = AttributesAcheron.@string(arguments, "livekit_url");
        if (url == null || !url.StartsWith("wss://", StringComparison.Ordinal)) {
            throw new Failure(Failure.Kind.invalid);
        }
        var token = AttributesAcheron.@string(arguments, "token");
        if (token == null || token.Length == 0) {
            throw new Failure(Failure.Kind.invalid);
        }
        // Busy is checked only after every argument is valid, so a malformed request reports
        // invalid even while a call is live.
        if (call != null) {
            throw new Failure(Failure.Kind.busy);
        }
        var offer = new Dictionary<string, object> { ["action"] = "call_offer", ["recipient"] = recipient };
        if (arguments.GetValueOrDefault("expiresAt") is { } expiresAt) {
            offer["expiresAt"] = expiresAt;
        }
        // The call is recorded only after the bridge returns a call id; if the offer throws, no
        // call is held and the exception reaches the caller.
        var started = await DesktopMessaging.shared.whatsAppCall(sessionId, offer);
        var whatsAppCallId = AttributesAcheron.@string(started, "callId");
        if (whatsAppCallId == null || whatsAppCallId.Length == 0) {
            throw new Failure(Failure.Kind.invalid);
        }
        // begin starts the watcher, which ends this outbound call as "unanswered" if it has not
        // connected within outboundRingLimit seconds.
        begin(new Call(conversationId, whatsAppCallId, sessionId, identity, url, token, outbound: true));
        return new Dictionary<string, object> {
            ["callId"] = whatsAppCallId,
            ["state"] = AttributesAcheron.@string(started, "state") ?? "ringing",
        };
    }

    /// <summary>A control for the live call: end it, or add a participant.</summary>
    private async Task<Dictionary<string, object>> perform(string control, Dictionary<string, object> arguments, string sessionId)
    {
        var current = call;
        // The call_id must name the live call's conversation; the comparison is ordinal and
        // case-sensitive, unlike carries.
        if (current == null || AttributesAcheron.@string(arguments, "call_id") != current.conversationId) {
            throw new Failure(Failure.Kind.invalid);
        }
        switch (control)
        {
            case "end":
                try { await DesktopMessaging.shared.whatsAppCall(current.sessionId, new Dictionary<string, object> { ["action"] = "call_end", ["call_id"] = current.whatsAppCallId }); }
                catch { /* The finish below ends the call regardless. */ }
                // The reason follows from the call's state: joined means it connected, otherwise
                // an outbound call went unanswered and an incoming one was missed.
                await finish(current.joined ? "ended" : current.outbound ? "unanswered" : "missed");
                return new Dictionary<string, object> { ["state"] = "ended" };
            case "add":
                if (AttributesAcheron.@string(arguments, "recipient") is not { } addPhone || !phone.IsMatch(addPhone)) {
                    throw new Failure(Failure.Kind.invalid);
                }
                return await DesktopMessaging.shared.whatsAppCall(current.sessionId, new Dictionary<string, object> { ["action"] = "call_add", ["call_id"] = current.whatsAppCallId, ["recipient"] = addPhone });
            default:
                throw new Failure(Failure.Kind.invalid);
        }
    }

    public sealed class Failure(Failure.Kind kind) : Exception
    {
        public readonly Kind kind = kind;

        public enum Kind { invalid, busy }
    }

    /// <summary>Whether the live, joined call renders into this exact conversation.</summary>
    public bool carries(string conversationId)
    {
        // The conversation id is matched ignoring case, so a GUID written in either case names the
        // same call.
        return call is { joined: true } current
            && string.Equals(current.conversationId, conversationId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Hang up the live call when it renders into this conversation; otherwise a no-op.</summary>
    public async Task endHere(string conversationId)
    {
        // call is read again because carries only tests; the pattern binds the same live call that
        // perform then checks.
        if (carries(conversationId) && call is { } current) {
            // perform throws invalid if the call changed between the check and the call, and that
            // is swallowed here.
            try { await perform("end", new Dictionary<string, object> { ["call_id"] = current.conversationId }, current.sessionId); }
            catch { /* the call already ended */ }
        }
    }

    /// <summary>The desktop hears the call's audio.</summary>
    public bool listeningHere { get; private set; }
    /// <summary>The user is seated in the call's room with the microphone on.</summary>
    public bool talkingHere { get; private set; }

    /// <summary>
    /// Adjust how this desktop takes part in the live call. `talking` joins (or leaves) the user's seat in the room;
    /// `listening` turns the monitor of the call's audio on or off, which stays off while the user is seated.
    /// </summary>
    public async Task<bool> setHere(string conversationId, string roomName, bool listening, bool talking)
    {
        if (!(carries(conversationId) && call is { } current)
            || DesktopMessaging.shared.existingWhatsAppHost(current.sessionId) is not { } host) {
            return false;
        }
        // Only a change of talking moves the seat, so repeated calls with the same flag do not
        // rejoin or leave the room.
        if (talking && !seated) {
            seated = await joinSeat(roomName);
            // The call may have finished during the join, when finish found no seat to leave; the
            // seat is then left here and the call's flags stay as finish cleared them.
            if (!carries(conversationId)) {
                if (seated) {
                    seated = false;
                    await leaveSeat();
                }
                return false;
            }
        } else if (!talking && seated) {
            seated = false;
            await leaveSeat();
        }
        talkingHere = seated;
        // Being seated counts as listening, yet the monitor stays off then, because the seated
        // user already hears the room.
        listeningHere = listening || seated;
        var monitor = listeningHere && !seated;
        // The seat script is awaited and the audio script is not, so the first call's result
        // decides nothing but failures of either are ignored.
        try { await host.call("return globalThis.DaltaliaCallSeat?.setMonitor(on)", new Dictionary<string, object> { ["on"] = monitor }, true); } catch { /* the call may have just ended */ }
        try { await host.call("globalThis.DaltaliaWhatsAppAudio?.setMonitor(on)", new Dictionary<string, object> { ["on"] = monitor }, false); } catch { }
        // True unless talking was asked for and the seat could not be joined.
        return !talking || seated;
    }

    /// <summary>Whether the user's seat in the room is joined.</summary>
    private bool seated;

    /// <summary>Join the room as the user's seat with the microphone on; false when access is refused or the join fails.</summary>
    private async Task<bool> joinSeat(string roomName)
    {
        if (roomName.Length == 0) {
            return false;
        }
        // Continuations run asynchronously so the access callbacks never resume this method inline
        // on the caller's thread.
        var access = new TaskCompletionSource<(string token, string url)?>(TaskCreationOptions.RunContinuationsAsynchronously);
        DaltaliaAPI.toggleLiveKitRoomAccess(roomName,
            (token, url) => access.TrySetResult((token, url)),
            (_) => access.TrySetResult(null));
        // A grant missing its token or url counts as refused, the same as the failure callback.
        if (await access.Task is { } grant && grant.token != null && grant.url != null) {
            try {
                await LiveKit.connectPrimary(grant.url, grant.token);
                await LiveKit.setMicrophone(true);
                Log.print("WhatsAppCalls: user seat: joined");
                return true;
            } catch (Exception error) {
                Log.print($"WhatsAppCalls: user seat: join failed: {error.Message}");
                // A connect that got part way is torn down so a failed join leaves no half-open
                // room.
                await leaveSeat();
            }
        } else {
            Log.print("WhatsAppCalls: user seat: no room access");
        }
        return false;
    }

    /// <summary>Leave the user's seat in the room.</summary>
    private static async Task leaveSeat()
    {
        try { await LiveKit.disconnectPrimary(); } catch { /* already gone */ }
    }

    // Grace between the first screening of a ringing call and the second.
    private const double ringBeforeAnswering = 10d;
    // How long an outbound call rings unanswered before it is ended as "unanswered".
    private const double outboundRingLimit = 60d;
    /// <summary>
    /// How long a call the bridge reports as ended with a "missing" record is still watched before it is treated as ended.
    /// </summary>
    private const double missingCallGrace = 3d;

    /// <summary>An incoming call: screened once while ringing and, after the grace, once more.</summary>
    private void incoming(Dictionary<string, object> @event, string sessionId)
    {
        var callId = AttributesAcheron.@string(@event, "callId");
        // An incoming call is ignored while another call is live, and always when it is video or
        // group; only one-to-one voice calls are screened.
        if (callId == null || callId.Length == 0 || call != null || AttributesAcheron.@bool(@event, "isVideo") == true || AttributesAcheron.@bool(@event, "isGroup") == true) {
            return;
        }
        // The same ring can be reported more than once; only the first report starts screening.
        if (!pendingIncoming.Add(callId)) {
            return; // decide each ring once
        }
        ScreenAndDecide();

        async void ScreenAndDecide()
        {
            try {
                // Only a "wait" decision leads to the second screening; any answer, rejection or
                // failure ends it here.
                if (!await screen(@event, callId, sessionId, "ringing")) {
                    return;
                }
                await Task.Delay(TimeSpan.FromSeconds(ringBeforeAnswering));
                await screen(@event, callId, sessionId, "unanswered");
            }
            finally {
                // The id leaves the pending set once screening ends, whatever the outcome, so a
                // later report of this call is screened again.
                pendingIncoming.Remove(callId); // a retry of this ring may decide afresh
            }
        }
    }

    /// <summary>
    /// Ask the service what to do with a ringing call: wait (true), answer it into a room, or reject it.
    /// </summary>
    private async Task<bool> screen(Dictionary<string, object> @event, string callId, string sessionId, string phase)
    {
        Dictionary<string, object> identity = null;
        // Without an identity for the session there is no one to ask, and the call is left to
        // ring.
        if (call != null || (identity = DesktopMessaging.shared.whatsAppCallIdentity(sessionId)) == null) {
            return false;
        }
        // The bridge is asked again right before the service is asked, so a ring that stopped
        // during the grace is not sent for a decision.
        if (await state(callId, sessionId) != "ringing") {
            return false; // cancelled / ended / taken elsewhere before we decided
        }
        // The identity fields are copied and then call and phase are added; an identity key named
        // "call" or "phase" is overwritten.
        var body = new Dictionary<string, object>(identity) {
            ["call"] = new Dictionary<string, object> {
                ["id"] = callId, ["from"] = AttributesAcheron.@string(@event, "from") ?? "", ["phone"] = AttributesAcheron.@string(@event, "phone") ?? "",
            },
            ["phase"] = phase,
        };
        try {
            var decision = await DesktopMessaging.shared.callAPI("incoming", body);
            switch (AttributesAcheron.@string(decision, "action")) {
                case "wait":
                    return true;
                case "answer":
                    if (AttributesAcheron.@string(decision, "call_id") is { } sessionCallId &&
                        AttributesAcheron.@string(decision, "livekit_url") is { } livekitUrl &&
                        AttributesAcheron.@string(decision, "token") is { } serverToken &&
                        call == null) {
                        // The call is taken before accepting, so its watcher already runs while
                        // the accept is in flight.
                        begin(new Call(sessionCallId, callId, sessionId, identity, livekitUrl, serverToken, outbound: false));
                        var accepted = 0;
                        try { await DesktopMessaging.shared.whatsAppCall(sessionId, new Dictionary<string, object> {
                            ["action"] = "call_accept", ["call_id"] = callId,
                        }); } catch { accepted = 1; }
                        // A failed accept closes the call as "failed", which finish reports to the
                        // service.
                        if (accepted == 1) {
                            await finish("failed");
                        }
                        // Every outcome but "wait" returns false so no second screening follows.
                        return false;
                    } else {
                        return false;
                    }
                case "reject":
                    try { await DesktopMessaging.shared.whatsAppCall(sessionId, new Dictionary<string, object> {
                        ["action"] = "call_reject", ["call_id"] = callId,
                    }); } catch { /* the ring expires on its own */ }
                    return false;
                default:
                    return false;
            }
        } catch {
            Log.print("WhatsAppCalls: incoming call decision failed");
            return false;
        }
    }

    /// <summary>Take a new call and watch its state on the bridge until it ends.</summary>
    private void begin(Call next)
    {
        call = next;
        var started = Date.now;
        // Any earlier watcher is cancelled; its loop also stops by itself once the conversation id
        // no longer matches.
        watcher?.Cancel();
        var cancel = new CancellationTokenSource();
        watcher = cancel;
        CallWatcher();

        // Joins the room once the call connects, and closes the call when it ends or an outbound ring runs too long.
        async void CallWatcher()
        {
            Date? missingSince = null;
            while (!cancel.IsCancellationRequested) {
                // The state is polled every 500 ms; cancelling during the delay ends the watcher
                // at once.
                try { await Task.Delay(TimeSpan.FromMilliseconds(500), cancel.Token); } catch { return; }
                var current = call;
                if (current == null || current.conversationId != next.conversationId) {
                    return; // a later call took the seat; its own watcher reports it
                }
                var read = await reading(current.whatsAppCallId, current.sessionId);
                // The read awaits the bridge, so cancellation and the live call are checked again
                // before acting on it.
                if (cancel.IsCancellationRequested || call is not { } still || still.conversationId != next.conversationId) {
                    return;
                }
                // the bridge may report the call under a newer id; adopt it
                if (read?.bid is { } currentWhatsAppCallId && currentWhatsAppCallId != still.whatsAppCallId) {
                    // The record is immutable; the call is replaced so later controls and the
                    // teardown use the new id.
                    still = still with { whatsAppCallId = currentWhatsAppCallId };
                    call = still;
                }
                var outcome = read?.cur;
                if (outcome == "ended" && read?.inf == "missing") {
                    // Example: "ended"/"missing" seen at 0 s is ignored until 3 s have passed; any
                    // other reading resets the timer.
                    missingSince ??= Date.now;
                    if (Date.now.timeIntervalSince(missingSince.Value) < missingCallGrace) {
                        continue; // a final result for our call may still arrive
                    }
                } else {
                    missingSince = null;
                }
                switch (outcome)
                {
                    case "ended":
                        await finish(still.joined ? "ended" : still.outbound ? "unanswered" : "missed");
                        return;
                    // A connected call joins only once; further "connected" readings fall through
                    // to default and do nothing.
                    case "connected" when !still.joined:
                        await join();
                        break;
                    default:
                        // started is when the call was taken, so the 60 s limit covers the whole
                        // ring of an outbound call.
                        if (!still.joined && still.outbound && Date.now.timeIntervalSince(started) > outboundRingLimit) {
                            try { await DesktopMessaging.shared.whatsAppCall(still.sessionId, new Dictionary<string, object> {
                                ["action"] = "call_end", ["call_id"] = still.whatsAppCallId,
                            }); } catch { /* dialing already stopped */ }
                            await finish("unanswered");
                            return;
                        }
                        break;
                }
            }
        }
    }

    /// <summary>The call's state as the bridge reports it, or null when it cannot be read.</summary>
    private async Task<string> state(string callId, string sessionId)
    {
        var outcome = await reading(callId, sessionId);
        // A reading that failed yields null, which screen treats as not ringing.
        return outcome is ({ } current, _, _) ? current : null;
    }

    /// <summary>
    /// WhatsApp's call state, raw record and current call id as the bridge reports them; null when the bridge cannot be asked.
    /// </summary>
    private async Task<(string cur, string inf, string bid)?> reading(string callId, string sessionId)
    {
        try {
            var decision = await DesktopMessaging.shared.whatsAppCall(sessionId, new Dictionary<string, object> {
                ["action"] = "call_state", ["call_id"] = callId,
            });
            return (AttributesAcheron.@string(decision, "state"), AttributesAcheron.@string(decision, "raw"), AttributesAcheron.@string(decision, "callId"));
        } catch {
            // default for a nullable tuple is null, meaning the bridge could not be asked.
            return default;
        }
    }

    private async Task join()
    {
        var current = call;
        if (current == null || current.joined) {
            return;
        }
        // joined is set before the awaits so the watcher's next poll does not start a second join.
        current = call = current with { joined = true };
        Log.print("WhatsAppCalls: connected; joining the call room");
        try {
            // Start the call's audio leg on the page first, then join the room from the same page.
            var host = DesktopMessaging.shared.existingWhatsAppHost(current.sessionId)
                ?? throw new Failure(Failure.Kind.invalid);
            // The audio leg is optional; the room join below is awaited and its failure ends the
            // call.
            try { await host.call("globalThis.DaltaliaWhatsAppAudio?.start()", null, false); } catch { /* no audio leg this run */ }
            await host.call("return await globalThis.DaltaliaCallSeat.join(url, token)",
                new Dictionary<string, object> { ["url"] = current.url, ["token"] = current.token }, true);
            Log.print("WhatsAppCalls: in the call room");
        } catch (Exception error) {
            Log.print($"WhatsAppCalls: could not join the call room: {error.Message}");
            try { await DesktopMessaging.shared.whatsAppCall(current.sessionId, new Dictionary<string, object> {
                ["action"] = "call_end", ["call_id"] = current.whatsAppCallId,
            }); } catch { }
            // After joined is set, finish reports only when the reason is "failed", so this
            // failure still reaches the service.
            await finish("failed");
        }
    }

    /// <summary>
    /// Close the call: leave the seat, stop the audio leg, end the call on WhatsApp and leave the room. The outcome is
    /// reported to the service unless a joined call ended normally.
    /// </summary>
    private async Task finish(string reason)
    {
        var current = call;
        if (current == null) {
            return;
        }
        // call is cleared before any await, so a second finish returns at once and the outcome is
        // reported once.
        call = null;
        watcher?.Cancel();
        watcher = null;
        listeningHere = false;
        talkingHere = false;
        if (seated) {
            seated = false;
            await leaveSeat();
        }
        var host = DesktopMessaging.shared.existingWhatsAppHost(current.sessionId);
        // The audio leg stops before the WhatsApp call ends and before the page leaves the room,
        // so no PCM is pushed to a closed call or room.
        try { if (host != null) await host.call("globalThis.DaltaliaWhatsAppAudio?.stop()", null, false); } catch { /* reconnect during teardown */ }
        try { await DesktopMessaging.shared.whatsAppCall(current.sessionId, new Dictionary<string, object> {
            ["action"] = "call_end", ["call_id"] = current.whatsAppCallId,
        }); } catch { /* already gone */ }
        try { if (host != null) await host.call("return await globalThis.DaltaliaCallSeat?.leave()", null, true); } catch { }
        // A joined call that ended normally is not reported; unanswered, missed and failed calls
        // are.
        if (current.joined && reason != "failed") {
            return;
        }
        var body = new Dictionary<string, object>(current.identity) {
            ["call_id"] = current.conversationId, ["event"] = reason,
        };
        try { await DesktopMessaging.shared.callAPI("event", body); } catch {
        }
    }

    /// <summary>The link went away: close the call as failed.</summary>
    public void stop()
    {
        if (call == null) {
            return;
        }
        // The teardown is started but not awaited, so stop returns before the call is closed.
        _ = finish("failed");
    }

    /// <summary>Route a message from the WhatsApp page: call audio, room audio, the room closing, or an incoming call.</summary>
    public void whatsAppMessage(Dictionary<string, object> message, string sessionId)
    {
        switch (AttributesAcheron.@string(message, "type"))
        {
            case "audio":
                // Distant side: into the call's room.
                if (call is not { joined: true } arriving || arriving.sessionId != sessionId) {
                    return;
                }
                DesktopMessaging.shared.existingWhatsAppHost(sessionId)?.fire("globalThis.DaltaliaCallSeat?.push(pcm, rate)", new Dictionary<string, object> {
                    ["pcm"] = message.GetValueOrDefault("pcm") ?? "", ["rate"] = message.GetValueOrDefault("rate") ?? 48000,
                }, true);
                break;
            case "roomAudio":
                // Room side: into the WhatsApp call so the phone hears it.
                if (call is not { joined: true } heard || heard.sessionId != sessionId) {
                    return;
                }
                DesktopMessaging.shared.existingWhatsAppHost(sessionId)?.fire("globalThis.DaltaliaWhatsAppAudio?.push(pcm, rate)", new Dictionary<string, object> {
                    ["pcm"] = message.GetValueOrDefault("pcm") ?? "", ["rate"] = message.GetValueOrDefault("rate") ?? 48000,
                }, false);
                break;
            case "roomClosed":
                // Only the page that carries the live call may close it.
                if (call is not { } closing || closing.sessionId != sessionId) {
                    return;
                }
                roomClosed();
                break;
            case "incoming":
                incoming(message, sessionId);
                break;
        }
    }

    /// <summary>The room closed while the call was connected: end the call.</summary>
    private void roomClosed()
    {
        var ended = call;
        // A room closing before the call connected does not end the call; the watcher still
        // decides its outcome.
        if (ended is not { joined: true }) {
            return;
        }
        Finish();

        async void Finish()
        {
            try { await DesktopMessaging.shared.whatsAppCall(ended.sessionId, new Dictionary<string, object> {
                ["action"] = "call_end", ["call_id"] = ended.whatsAppCallId,
            }); } catch { /* the call already ended */ }
            await finish("ended");
        }
    }
}
