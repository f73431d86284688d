using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acheron;

namespace Acheron;

//	A single node in a pond. Wraps an async task with name + result state.
//	The task body controls when to complete by calling the supplied `complete` action.
public class Pebble {
	public readonly string name;
	public State state { get; private set; }
	//	Check if the Pebble has finished in any way
	public bool succeeded => state == State.succeeded;
	public bool failed => state == State.failed;
	public bool completed => state == State.succeeded || state == State.failed;
	public bool skipped => state == State.pending;
	
	/// <summary>
	/// Defaults to never ready, so a pebble stays pending (skipped) until a caller assigns a
	/// readiness check.
	/// </summary>
	public Func<bool> ready = () => {
		return false; 
	};
	
	private readonly bool onMain;
	private readonly Action<Action<bool>> payload;

	internal Pebble(string name, bool onMain, Action<Action<bool>> payload) {
		this.name = name;
		this.onMain = onMain;
		this.payload = payload;
	}

	internal void attemptToStart(Pond pond) {
		// Guards against starting twice: iterate() calls this for every pebble on each pass,
		// including ones already running or finished.
		if (state != State.pending || !ready()) {
			return;
		}
		state = State.running;
		var dispatch = onMain ? DispatchQueue.main : DispatchQueue.global();
		dispatch.async(() => {
			// Centers the name in a dash banner; odd-length names get one extra dash so both sides
			// balance, e.g. a 5-character name gets 13 dashes on the left and 13 plus 1 on the
			// right.
			var prefix = new string('-', Math.Max(0, 32 - name.Length) / 2);
			Log.print($"        {prefix}{(name.Length % 2 == 1 ? "-" : "")} [ {name} ] {prefix}");
			payload(success => {
				// State changes and the next iterate() are serialized on the pond queue, so
				// concurrent completions from background pebbles can't race.
				pond.queue.async(() => {
					state = success ? State.succeeded : State.failed;
					pond.iterate();
				});
			});
		});
	}

	internal void reset() => state = State.pending;

	//	Hypothetical outcome for test()'s dry-run. Set via Pond.test's shouldSucceed/shouldFail lists; never written by real executions.
	private State? _testState;
	public State? testState {
		get => _testState;
		set {
			if (value == State.pending || value == State.running)
				throw new InvalidOperationException($"Pebble [{name}] testState must be succeeded or failed");
			_testState = value;
		}
	}

	internal void attemptToTest() {
		if (state != State.pending || !ready())
			return;
		if (testState == null)
			throw new InvalidOperationException($"Pebble [{name}] not provided a testState");
		// A dry run resolves instantly to the assigned outcome with no intermediate running state.
		state = testState.Value;
	}

	public enum State { pending, running, succeeded, failed }
}

//	A Pond is a graph of pebbles. Each pebble runs only after all its dependencies have resolved (succeeded or failed).
//	Failure transitively skips every pebble that depends on the failed one.
public class Pond {
	private readonly List<Pebble> pebbles = new List<Pebble>();
	internal readonly DispatchQueue queue = DispatchQueue.serial("pond");

	private bool completed = false;
	private readonly List<Action> tasks = new List<Action>();
	
	public Pond() { }

	private void checkIfComplete() {
		if (!complete)
			return;
		Log.print("[ Pond Complete ] ====================================");
		Log.print("\t Succeeded Pebbles ===========\n" + Pond.names(pebbles.Where(pebble => pebble.succeeded)));
		Log.print("\t Failed Pebbles ==============\n" + Pond.names(pebbles.Where(pebble => pebble.failed)));
		Log.print("\t Skipped Pebbles =============\n" + Pond.names(pebbles.Where(pebble => pebble.skipped)));
		DispatchQueue.main.async(onCompleted);
	}
	
	private static string names(IEnumerable<Pebble> pebbles) {
		return string.Join("\n", pebbles.Select(pebble => "\t\t - " + pebble.name));
	}
	/// <summary>
	/// True whenever nothing is running, so it also holds before start and when every pebble is
	/// only blocked; any pebble still pending then is reported as skipped.
	/// </summary>
	public bool complete => pebbles.All(pebble => pebble.state != Pebble.State.running);
	public bool started => pebbles.Any(pebble => pebble.state != Pebble.State.pending);
	internal void iterate() {
		foreach (Pebble pebble in pebbles)
			pebble.attemptToStart(this);
		checkIfComplete();
	}

	protected virtual void onCompleted() {
		completed = true;
		foreach (Action task in tasks)
			task();
		onComplete?.Invoke();
	}

	public Pebble pebble(string name, Action<Action<bool>> payload, bool onMain = true) {
		var pebble = new Pebble(name, onMain, payload);
		pebbles.Add(pebble);
		return pebble;
	}

	//	Convenience overload for async payloads. The task body controls completion via its return value: true = succeeded, false = failed.
	public Pebble pebble(string name, Func<Task<bool>> payload, bool onMain = true) {
		return pebble(name, async complete => complete(await payload()), onMain);
	}

	public void addCompletionTask(Action task) {
		if (completed)
			DispatchQueue.main.async(task);
		else
			tasks.Add(task);
	}
	
	//	Optional completion hook, replaced on each start.
	private Action? onComplete;

	//	Start the pond. `onComplete` fires once after every pebble resolves (success or failure) AND after every completion-task added via addCompletionTask.
	//	Completion tasks added after the pond already finished still fire - they are scheduled on the main thread the moment they're added while the pond is in the completed state.
	public virtual void start(Action? onComplete = null) {
		// Ignored while a run is in flight; a finished pond can be restarted and rerun from
		// scratch.
		if (started && !completed)
			return;
		reset();
		queue.async(() => {
			this.onComplete = onComplete;
			Log.print("[ Pond Starting ] ====================================");
			iterate();
		});
	}

	public void reset() {
		completed = false;
		// Runs synchronously on the pond queue so pebble states aren't reset while a completion is
		// being recorded there.
		queue.sync(() => {
			foreach (Pebble pebble in pebbles)
				pebble.reset();
		});
	}

	//	Awaitable form of `start(onComplete)` so a caller can `await ponds(...)` when sequencing whole pond graphs, instead of building one giant pond that rebuilds and runs every time.
	//	The existing constraints stay pebble-to-pebble inside each pond. Returns once every pebble has resolved; the DispatchQueue.main hop inside checkIfComplete means the continuation also resumes on the main thread, so it's safe to touch UI afterward.
	public Task startAndWait() {
		// Continuations run asynchronously so awaiting code doesn't execute inline inside
		// onCompleted before the remaining completion tasks finish.
		var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		this.start(() => done.SetResult());
		return done.Task;
	}

	//	Resolve the graph as if it ran, but with predetermined outcomes instead of awaiting any payload - nothing async.
	//	Every pebble's testState must be set first (true = succeeds, false = fails); never-executed pebbles derive skip vs run exactly as execution would.
	//	Pebbles in shouldSucceed/shouldFail are hypothetical and don't have to exist - `ready` still gates them, so a dependent with testState set and whose dependency never resolved still reads as a mismatch.
	public bool test(IReadOnlyList<Pebble> shouldSucceed, IReadOnlyList<Pebble> shouldFail) {
		foreach (Pebble pebble in pebbles) {
			pebble.reset();
			pebble.testState = null;
		}
		foreach (Pebble add in shouldSucceed)
			add.testState = Pebble.State.succeeded;
		foreach (Pebble to in shouldFail)
			to.testState = Pebble.State.failed;
		var missing = pebbles.Where(pebble => pebble.testState == null).ToList();
		// Pebbles whose dependencies never resolve stay pending, so the loop converges when a full
		// pass moves no pebble out of pending.
		int skippedCount = pebbles.Count(pebble => pebble.skipped);
		int lastSkippedCount;
		do {
			lastSkippedCount = skippedCount;
			foreach (Pebble pebble in pebbles)
				pebble.attemptToTest();
			skippedCount = pebbles.Count(pebble => pebble.skipped);
		} while (lastSkippedCount != skippedCount); //  Iterate until the skipped count no longer changes
		bool compare(string label, IReadOnlyList<Pebble> should, List<Pebble> actual) {
			var missingFailures = should.Where(pebble => !actual.Contains(pebble)).ToList();
			var extraFailures = actual.Where(pebble => !should.Contains(pebble)).ToList();
			foreach (Pebble failure in missingFailures)
				Log.print($"\t{label} pebble [{failure.name}] should appear, but does not");
			foreach (Pebble failure in extraFailures)
				Log.print($"\t{label} pebble [{failure.name}] does appear, but shouldn't");
			return missingFailures.Count == 0 && extraFailures.Count == 0;
		}
		bool compareSucceeded = compare("Succeeded", shouldSucceed, pebbles.Where(pebble => pebble.succeeded).ToList());
		bool compareFailed = compare("Failed", shouldFail, pebbles.Where(pebble => pebble.failed).ToList());
		// Pebbles given no outcome are expected to end skipped; attemptToTest throws if one of
		// them actually becomes ready.
		bool compareSkipped = compare("Skipped", missing, pebbles.Where(pebble => pebble.skipped).ToList());
		return compareSucceeded && compareFailed && compareSkipped;
	}
}
