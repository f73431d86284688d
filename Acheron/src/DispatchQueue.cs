/*
 * Provides three kinds of queue. The main queue posts to the UI DispatcherQueue, which it looks up
 * on every call. The global queue runs work on the thread pool. A serial queue owns one background
 * thread that runs its actions in the order they were added. The async, asyncAfter and sync
 * methods branch on which of these the queue is. Main-queue actions are skipped once
 * AcheronApp.closed is set.
 */
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.UI.Dispatching;

namespace Acheron;


public class DispatchQueue
{
	/// <summary>
	/// Uses a delegate so that the dispatcher is read when each call is made, not when this field
	/// is initialized.
	/// </summary>
	public static readonly DispatchQueue main = new DispatchQueue(() => AcheronApp.dispatcher);
	private static readonly DispatchQueue globalQueue = new DispatchQueue();

	private readonly Func<DispatcherQueue?>? dispatcher;
	private readonly BlockingCollection<Action>? work;
	private readonly Thread? thread;

	private DispatchQueue(Func<DispatcherQueue?>? dispatcher = null, string? label = null)
	{
		this.dispatcher = dispatcher;
		if (label is not null)
		{
			BlockingCollection<Action> work = new BlockingCollection<Action>();
			this.work = work;
			// A background thread does not keep the process alive. It blocks on the collection
			// between actions and runs them one at a time.
			thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true, Name = label };
			thread.Start();
		}
	}

	public static DispatchQueue global() => globalQueue;

	public static DispatchQueue serial(string label) => new DispatchQueue(label: label);

	public bool isCurrent
	{
		get
		{
			// Returns false when no dispatcher is available yet.
			if (dispatcher is not null) return dispatcher()?.HasThreadAccess == true;
			if (thread is not null) return Thread.CurrentThread == thread;
			// On the global queue, any thread-pool thread counts as current, so a sync call made
			// from one of them runs inline.
			return Thread.CurrentThread.IsThreadPoolThread;
		}
	}

	public void async(Action action)
	{
		if (dispatcher is not null)
		{
			// If the dispatcher is null, the action is silently dropped.
			dispatcher()?.TryEnqueue(() => { if (!AcheronApp.closed) action(); });
		}
		else if (work is not null)
		{
			work.Add(action);
		}
		else
		{
			ThreadPool.QueueUserWorkItem(_ => action());
		}
	}

	public void asyncAfter(double seconds, Action action)
	{
		if (dispatcher is null)
		{
			// The delay is clamped at zero. When it ends, the action is routed through async onto
			// this queue.
			Task.Delay(TimeSpan.FromSeconds(Math.Max(0, seconds))).ContinueWith(_ => async(action));
		}
		else if (dispatcher() is DispatcherQueue queue)
		{
			DispatcherQueueTimer timer = queue.CreateTimer();
			timer.Interval = TimeSpan.FromSeconds(Math.Max(0, seconds));
			timer.IsRepeating = false;
			Windows.Foundation.TypedEventHandler<DispatcherQueueTimer, object>? fire = null;
			// The handler is declared first so it can refer to itself. It stops the timer and
			// unsubscribes, so it fires only once.
			fire = (_, _) =>
			{
				timer.Stop();
				timer.Tick -= fire;
				if (!AcheronApp.closed) action();
			};
			timer.Tick += fire;
			timer.Start();
		}
	}

	public T sync<T>(Func<T> block)
	{
		// Running inline avoids a deadlock, for example a serial thread waiting on itself.
		if (isCurrent) return block();
		T result = default!;
		ExceptionDispatchInfo? error = null;
		ManualResetEventSlim done = new ManualResetEventSlim();
		// Captures the exception so it can be rethrown on the caller with its original stack. done
		// is set on every path.
		Action run = () => { try { result = block(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); } };
		if (dispatcher is not null)
		{
			// A skipped or dropped action releases the waiting caller with the default result.
			if (dispatcher()?.TryEnqueue(() => { if (!AcheronApp.closed) run(); else done.Set(); }) != true) return result;
		}
		else async(run);
		done.Wait();
		error?.Throw();
		return result;
	}

	public void sync(Action block)
	{
		// Adapts an Action to the generic overload by returning a dummy value.
		sync(() => { block(); return true; });
	}
}
