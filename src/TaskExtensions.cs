namespace IXVEVO.JamServices.Libraries.Wpp
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Support the ability to override the task cancellation
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Override any created task's ability to cancel.
        /// </summary>
        /// <typeparam name="T">the task type.</typeparam>
        /// <param name="task">the task to override.</param>
        /// <param name="cancellationToken">the cancellation token to use to control the task.</param>
        /// <returns>the task.</returns>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            // This source completes only when the token fires; it is never faulted or cancelled.
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                // The underlying task is not stopped; on cancellation the wait simply stops and
                // its eventual result or fault goes unobserved here.
                if (task != await Task.WhenAny(task, tcs.Task).ConfigureAwait(false))
                {
                    throw new OperationCanceledException(cancellationToken);
                }

                // Awaiting again passes on the task's result or rethrows its own exception.
                return await task.ConfigureAwait(false);
            }
        }
    }
}
