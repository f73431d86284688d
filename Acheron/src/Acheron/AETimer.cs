using System;
using Microsoft.UI.Dispatching;
using Windows.Foundation;

namespace Acheron;

//	Repeating dispatch-queue timer. Keeps one DispatcherQueueTimer alive across repeats instead of allocating a fresh one per tick.
//	reschedule() drops the pending callback and re-arms at half the interval - but only if the tick's own closure hasn't already rescheduled itself (generation counter), preserving the original "defer past the mutation" semantics without re-entrancy bugs.
public class AETimer {
	private int generation;
	private DispatcherQueueTimer? timer;
	private readonly TypedEventHandler<DispatcherQueueTimer, object> onTick;
	private Action closure = () => { };
	private double _interval = 1.0 / 60;
	
	public AETimer() {
		// Ticks arriving after the app is closed are dropped.
		onTick = (_, _) => {
			if (!AcheronApp.closed)
				this.tick();
		};
	}

	public double interval {
		get => _interval;
		// Changing the interval while running fires immediately and then continues at the new
		// cadence.
		set { _interval = value; if (running) schedule(0); }
	}

	public bool running { get; private set; }

	private void schedule(double seconds) {
		// Each schedule bumps the generation, which tick() compares to detect that the closure
		// re-armed the timer.
		generation++;
		if (timer == null) {
			timer = AcheronApp.dispatcher.CreateTimer();
			// One-shot timer re-armed per tick, so the interval can change between ticks and a
			// slow closure never queues overlapping ticks.
			timer.IsRepeating = false;
			timer.Tick += onTick;
		}
		timer.Stop();
		timer.Interval = TimeSpan.FromSeconds(seconds);
		timer.Start();
	}

	private void tick() {
		if (!running)
			return;
		int fired = generation;
		closure();
		//	Only re-arm ourselves if the closure didn't already schedule a different time (e.g. via reschedule()). Otherwise we'd double-fire.
		if (generation == fired)
			schedule(interval);
	}

	public void configure(double interval, Action closure) {
		this.closure = closure;
		this.interval = interval;
	}

	public void start() {
		if (running) return;
		running = true;
		schedule(0);
	}

	//	Stops firing but keeps the configured interval and closure, so a later start() resumes normal cadence without having to reconfigure.
	public void stop() {
		running = false;
		generation++;   //  invalidate anything pending so a synchronous tick can't reschedule a dead timer
		DispatcherQueueTimer? timer = this.timer;
		if (timer == null)
			return;
		timer.Stop();
		// Unsubscribing and dropping the timer means the next start() creates a fresh one.
		timer.Tick -= onTick;
		this.timer = null;
	}

	public void reschedule() {
		if (!running) return;
		schedule(interval / 2);
	}
}
