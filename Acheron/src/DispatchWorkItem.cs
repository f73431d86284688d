/*
 * Wraps an action with a cancel flag. The extension methods schedule perform, so a cancel that
 * happens before the item runs skips the block.
 */
namespace Acheron;

public class DispatchWorkItem
{
	private readonly Action block;
	/// <summary>
	/// Volatile, so a cancel made on another thread is seen by the thread that runs the item.
	/// </summary>
	private volatile bool cancelled;

	public DispatchWorkItem(Action block)
	{
		this.block = block;
	}

	public bool isCancelled => cancelled;

	public void cancel()
	{
		cancelled = true;
	}

	public void perform()
	{
		if (!cancelled) block();
	}
}

public static class DispatchWorkItemAcheron
{
	public static void async(this DispatchQueue queue, DispatchWorkItem workItem)
	{
		queue.async(workItem.perform);
	}

	public static void asyncAfter(this DispatchQueue queue, double seconds, DispatchWorkItem workItem)
	{
		queue.asyncAfter(seconds, workItem.perform);
	}
}
