/*
 * WithCancellation races the task against a TaskCompletionSource that the token's callback
 * completes. On cancellation it throws OperationCanceledException and leaves the original task
 * running, and the registration is disposed either way.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ToolBoxLockBoard
{
    public static class AsyncExtensions
    {
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>) s).TrySetResult(true), tcs))
            {
                var tcsTask = tcs.Task;
                if (task != await Task.WhenAny(task, tcsTask))
                    throw new OperationCanceledException(cancellationToken);
            }

            // The task has already completed here, so Result does not block, but a faulted task
            // rethrows its error wrapped in an AggregateException.
            return task.Result;
        }
    }
}
