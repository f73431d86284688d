using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Acheron;

// The only place in Acheron that owns the thread GTK lives on.
public static class GtkThread
{
	/// <summary>
	/// The first read runs the GTK probe; later reads reuse its result.
	/// </summary>
	public static bool available => started.Value;

	// Runs `work` on GTK's thread and hands back its result.
	public static Task<T> run<T>(Func<T> work)
	{
		// Continuations run asynchronously so code awaiting the task does not resume inline on
		// GTK's thread.
		var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

		if (!available)
		{
			// Without GTK the task faults at once rather than waiting on a loop that never runs.
			completion.SetException(new InvalidOperationException("GTK is not available."));
			return completion.Task;
		}

		GLib.Idle.Add(
			GLib.Priority.Default,
			new GLib.IdleHandler(() =>
			{
				try
				{
					completion.SetResult(work());
				}
				catch (Exception e)
				{
					completion.SetException(e);
				}

				// Returning false removes the idle source, so the work runs exactly once.
				return false;
			}));

		return completion.Task;
	}

	public static Task run(Action work)
		=> run(() =>
		{
			work();
			// The value is only a placeholder that lets the generic overload carry the action.
			return true;
		});

	// Queues `work` on GTK's thread and returns before it has run.
	public static void post(Action work)
	{
		// Without GTK the work is dropped silently, since there is no caller left to report to.
		if (!available)
		{
			return;
		}

		GLib.Idle.Add(
			GLib.Priority.Default,
			new GLib.IdleHandler(() =>
			{
				try
				{
					work();
				}
				catch (Exception e)
				{
					// Only the message is logged; the exception goes no further, keeping GTK's
					// loop running.
					Log.print("GtkThread: " + e.Message);
				}

				return false;
			}));
	}

	static readonly Lazy<bool> started = new(() =>
	{
		try
		{
			var type = Assembly.Load("Uno.UI.WebView.X11")
				.GetType("Uno.UI.WebView.Skia.X11.X11NativeWebView", throwOnError: true)!;

			// Its static constructor initialises GTK the first time it runs and never throws; the private `_initException` is how the browser reports that it could not.
			RuntimeHelpers.RunClassConstructor(type.TypeHandle);

			// A missing field counts as success, as does a null one.
			return type.GetField("_initException", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) is null;
		}
		catch (Exception e)
		{
			// Without the browser (its package is not served for Uno 7) GTK gets a thread of its own.
			Log.print("GtkThread: no browser to start GTK: " + e.Message);
			return startOwnLoop();
		}
	});

	static bool startOwnLoop()
	{
		var ready = new TaskCompletionSource<bool>();
		new System.Threading.Thread(() =>
		{
			string[] args = [];
			try { if (!Gtk.Application.InitCheck("Acheron", ref args)) { ready.TrySetResult(false); return; } }
			catch (Exception e) { Log.print("GtkThread: no GTK: " + e.Message); ready.TrySetResult(false); return; }
			ready.TrySetResult(true);
			Gtk.Application.Run();
		}) { IsBackground = true, Name = "GTK" }.Start();
		return ready.Task.GetAwaiter().GetResult();
	}
}
