using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;

/// Watches for the test call arriving as a regular inbound call, which shows that call
/// forwarding reaches Daltalia. If none arrives within the time limit, the test counts as unanswered.
public class CallAnsweringTestController {
    public enum Status {
        waiting,
        answered,
        unanswered
    }

    public CallAnsweringTestViewController? vc;
    public Status status { get; private set; } = Status.waiting;

    /// The calls that were live when the window opened stay on the books, so only something
    /// newer than this counts as the test.
    Date openedAt = new Date();

    Scope subscriptions = new Scope();

    /// Calls reach us two ways: pushed through the calls flow, and pulled by the server poll
    /// this timer drives as a backstop.
    readonly AETimer syncTimer = new AETimer();

    public void start() {
        // Restarting resets the window, so a sheet shown again waits another ninety seconds and
        // ignores calls from the earlier attempt.
        openedAt = new Date();
        status = Status.waiting;
        vc?.load();
        // The old scope may already be cancelled by stop, so each start needs a fresh one before
        // subscribing again.
        subscriptions = new Scope();
        Observers.calls.callsFlow.sink(subscriptions, check);
        syncTimer.configure(5, tick);
        syncTimer.start();
    }

    public void stop() {
        subscriptions.cancel();
        syncTimer.stop();
    }

    void tick() {
        Daltalia.deltaPoller.poll();
        // The poll runs on every tick, even after the result is settled, because the timer keeps
        // running until stop is called.
        if (status != Status.waiting || new Date().timeIntervalSince(openedAt) < 90)
            // Ninety seconds for ring plus connect.
            return;
        // This fires once at most: after this the status is no longer waiting, and the early
        // return above skips every later tick.
        status = Status.unanswered;
        vc?.load();
    }

    /// Called on every change to the call list.
    void check(List<Call> calls) {
        if (status == Status.answered)
            return;
        if (!calls.Any(call => isTestCall(call.raw)))
            return;
        // Stopping here cancels the flow subscription and the timer, so a later tick can never
        // turn an answered test into unanswered.
        status = Status.answered;
        stop();
        vc?.load();
    }

    /// An inbound call that came in neither over a channel nor an in-app line, isn't a call to
    /// oneself, and started no earlier than five seconds before the window opened.
    bool isTestCall(ConversationStruct call)
        => (call.direction == "inbound") &&
           (call.body.channel == null) &&
           !call.body.isInAppVoip &&
           (call.body.flags?.isSelfCall != true) &&
           (string.IsNullOrEmpty(call.fromPhoneNo) ||  // calls addressed to our anonymous VoIP ID carry no numbers
            call.fromPhoneNo != call.toPhoneNo) &&
           ((call.startedAt ?? call.createdAt) >= openedAt.addingTimeInterval(-5));
}
