using Acheron;
using System;
using System.Collections.Generic;

namespace IxvoTia;

/// <summary>
/// The sync loop. Asks the account service's syncData for every change since the last server
/// time and feeds the answer to the observers. It polls every `interval` seconds; after a write
/// or a wake it bursts (polls at 1, 2, 3, 5 and 8 second steps), and while a call is live it polls
/// every `liveInterval` seconds. All state is kept on the main queue.
/// </summary>
public sealed class DeltaPoller
{
    public const double interval = 15;
    public const double liveInterval = 2;
    static readonly double[] burstSteps = [1, 2, 3, 5, 8];
    /// <summary>
    /// How far before the first poll the first checkpoint lies, so rows written while the initial
    /// load ran, or under a small clock difference, still arrive. Merging a row twice is harmless.
    /// </summary>
    const double startOverlap = 300;
    /// <summary>
    /// A live mode that sees no live call stops after this long.
    /// </summary>
    const double liveGrace = 60;

    public bool running { get; private set; }
    public Date? since { get; private set; }

    bool inFlight;
    bool pollAgain;
    int timerGeneration;
    int burstStep = -1;
    Date liveUntil = Date.distantPast;
    readonly List<Action> waiters = [];

    public void start() => DispatchQueue.main.async(() =>
    {
        if (running) return;
        running = true;
        since ??= new Date().addingTimeInterval(-startOverlap);
        run();
    });

    /// <summary>
    /// Signing out stops the loop and forgets the checkpoint, so the next account starts afresh.
    /// </summary>
    public void stop() => DispatchQueue.main.async(() =>
    {
        running = false;
        since = null;
        burstStep = -1;
        liveUntil = Date.distantPast;
        timerGeneration++;
        finishWaiters();
    });

    /// <summary>
    /// Polls now; completion runs once the answer has been handed to the observers (or the poll
    /// failed, or the loop is not running).
    /// </summary>
    public void poll(Action? completion = null) => DispatchQueue.main.async(() =>
    {
        if (completion != null) waiters.Add(completion);
        run();
    });

    /// <summary>
    /// Polls at short steps for a while, so the result of a write shows without waiting for the
    /// regular poll.
    /// </summary>
    public void burst() => DispatchQueue.main.async(() =>
    {
        burstStep = 0;
        if (!inFlight) schedule(nextDelay());
    });

    /// <summary>
    /// Polls fast while a call is live (a call being placed counts too).
    /// </summary>
    public void burstOn() => DispatchQueue.main.async(() =>
    {
        liveUntil = new Date().addingTimeInterval(liveGrace);
        if (!inFlight) schedule(liveInterval);
    });

    /// <summary>
    /// The app came back to the front: poll now, then burst.
    /// </summary>
    public void wake(Action? completion = null)
    {
        poll(completion);
        burst();
    }

    void run()
    {
        if (!running)
        {
            finishWaiters();
            return;
        }
        if (inFlight)
        {
            // Coalesces requests made while a poll is out into one more poll after it.
            pollAgain = true;
            return;
        }
        inFlight = true;
        timerGeneration++;
        var generation = Observers.generation;
        var checkpoint = since ?? new Date().addingTimeInterval(-startOverlap);
        DaltaliaAPI.delta(checkpoint, delta =>
        {
            // An answer for an account that has since signed out is dropped.
            if (running && generation == Observers.generation)
            {
                since = delta.serverTime;
                Observers.apply(delta);
                if (delta.todos.Count > 0) _ = Observers.todos.execute(delta.todos);
            }
            finished();
        }, () =>
        {
            Log.print("DeltaPoller: syncData failed");
            finished();
        });
    }

    void finished()
    {
        inFlight = false;
        // The waiters are answered after the observers took the delta (Observers.apply queues its
        // work on the main queue first).
        DispatchQueue.main.async(finishWaiters);
        if (!running) return;
        if (pollAgain)
        {
            pollAgain = false;
            run();
            return;
        }
        schedule(nextDelay());
    }

    void finishWaiters()
    {
        var done = new List<Action>(waiters);
        waiters.Clear();
        foreach (var waiter in done) waiter();
    }

    double nextDelay()
    {
        if (burstStep >= 0 && burstStep < burstSteps.Length)
        {
            return burstSteps[burstStep++];
        }
        burstStep = -1;
        var now = new Date();
        // A live call keeps the fast cadence going for as long as it lasts.
        if (Observers.calls.hasActiveCalls || Observers.voip.isActive) liveUntil = now.addingTimeInterval(liveGrace);
        return now < liveUntil ? liveInterval : interval;
    }

    void schedule(double delay)
    {
        if (!running) return;
        var generation = ++timerGeneration;
        DispatchQueue.main.asyncAfter(delay, () =>
        {
            // A later schedule or poll replaced this timer.
            if (generation != timerGeneration || !running) return;
            run();
        });
    }
}
