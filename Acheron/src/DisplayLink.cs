/*
 * Calls tick on every CompositionTarget.Rendering frame from construction until invalidate, unless
 * the app has closed. timestamp reads a stopwatch shared by all instances.
 */
using System.Diagnostics;
using Microsoft.UI.Xaml.Media;

namespace Acheron;


public class DisplayLink
{
	private static readonly Stopwatch clock = Stopwatch.StartNew();

	public static double timestamp => clock.Elapsed.TotalSeconds;

	private readonly Action tick;
	private bool running;

	public DisplayLink(Action tick)
	{
		this.tick = tick;
		running = true;
		CompositionTarget.Rendering += render;
	}

	private void render(object? sender, object? e)
	{
		if (!AcheronApp.closed) tick();
	}

	public void invalidate()
	{
		// The flag makes repeated invalidate calls harmless and prevents a second unsubscribe.
		if (!running) return;
		running = false;
		CompositionTarget.Rendering -= render;
	}
}
