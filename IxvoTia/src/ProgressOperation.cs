/*
 * Runs a cancellable, progress-reporting delegate on the thread pool and exposes it as a
 * Windows.Foundation async operation. The constructor starts the work and attaches a continuation,
 * so no separate start call exists. Status, GetResults and ErrorCode all read the one underlying
 * task. The completion handler can be set before or after the work ends, and a shared flag limits
 * it to a single call.
 */
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace IxvoTia;

sealed class ProgressOperation<TResult, TProgress> : IAsyncOperationWithProgress<TResult, TProgress>
{
    static int nextId;
    readonly CancellationTokenSource cancel = new();

    internal readonly Task<TResult> task;

    /// <summary>
    /// Each instance takes the next value of the process-wide counter, so concurrently created
    /// operations get distinct ids.
    /// </summary>
    public uint Id { get; } = (uint)Interlocked.Increment(ref nextId);

    public AsyncOperationProgressHandler<TResult, TProgress>? Progress { get; set; }

    AsyncOperationWithProgressCompletedHandler<TResult, TProgress>? completed;
    /// <summary>
    /// Becomes 1 once any completion handler has run; it stays 0 while no handler is set.
    /// </summary>
    int completedFired;

    void FireCompleted(AsyncOperationWithProgressCompletedHandler<TResult, TProgress>? handler)
    {
        if (handler is not null && Interlocked.Exchange(ref completedFired, 1) == 0)
        {
            handler.Invoke(this, Status);
        }
    }

    public AsyncOperationWithProgressCompletedHandler<TResult, TProgress>? Completed
    {
        get => completed;
        set
        {
            completed = value;
            // A handler assigned after the task has finished would miss the continuation, so it is
            // invoked here instead.
            if (task.IsCompleted && value is not null)
            {
                FireCompleted(value);
            }
        }
    }

    /// <summary>
    /// Blocks until the task ends and rethrows its exception directly rather than wrapped in an
    /// AggregateException.
    /// </summary>
    public TResult GetResults() => task.GetAwaiter().GetResult();

    /// <summary>
    /// Created, waiting and running task states all map to Started.
    /// </summary>
    public AsyncStatus Status => task.Status switch
    {
        TaskStatus.RanToCompletion => AsyncStatus.Completed,
        TaskStatus.Canceled => AsyncStatus.Canceled,
        TaskStatus.Faulted => AsyncStatus.Error,
        _ => AsyncStatus.Started
    };

    public Exception? ErrorCode => task.Exception?.InnerException;

    /// <summary>
    /// Only signals the token passed to the delegate; the work stops only if the delegate observes
    /// it.
    /// </summary>
    public void Cancel() => cancel.Cancel();

    public void Close()
    {
    }

    public ProgressOperation(
        Func<CancellationToken, IProgress<TProgress>, Task<TResult>> run)
    {
        task = Task.Run(() => run(cancel.Token, new Reporter(this)));
        // Reads the handler current at completion; if none is set yet, the setter above fires it
        // later.
        task.ContinueWith(_ => FireCompleted(Volatile.Read(ref completed)), TaskScheduler.Default);
    }

    sealed class Reporter(ProgressOperation<TResult, TProgress> operation) : IProgress<TProgress>
    {
        /// <summary>
        /// Forwards each report synchronously on the reporting thread to whatever Progress handler
        /// is set at that moment.
        /// </summary>
        public void Report(TProgress value) => operation.Progress?.Invoke(operation, value);
    }
}
