/*
 * An operation is started with a function that receives a SemaphoreSlim. It is ended by completing
 * it with result data or by cancelling it. WaitForCompletion lets another task wait for that end,
 * and the events report either outcome.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace eaSieAppPlatforms.Interfaces
{
    public interface IEaSieBackendAsyncOperation
    {
        event EventHandler<EventArgs> OperationCompleted;

        event EventHandler<EventArgs> OperationCanceled;

        bool IsCompleted { get; }

        bool IsCanceled { get; }

        object OperationResult { get; }

        Task StartBackendOperation(Func<SemaphoreSlim, Task> operation, CancellationToken cancellationToken);

        void CancelBackendOperation();

        void CompleteBackendOperation(object resultData);

        Task WaitForCompletion(CancellationToken cancellationToken);
    }
}
