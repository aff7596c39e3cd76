/*
 * One backend operation that is completed or cancelled from outside. Two semaphores start at 0
 * with a maximum of 1: _signal is awaited by WaitForCompletion, and _operationCompletedSignal is
 * handed to the delegate run by StartBackendOperation. CompleteBackendOperation stores the result,
 * releases both and raises OperationCompleted. CancelBackendOperation clears the result, raises
 * OperationCanceled and disposes the semaphores, so it must be the last call on an instance.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using eaSieAppPlatforms.Interfaces;

namespace eaSieAppPlatforms.Services
{
    public class DefaultEaSieBackendOperation : IEaSieBackendAsyncOperation, IDisposable
    {
        public event EventHandler<EventArgs> OperationCompleted;
        public event EventHandler<EventArgs> OperationCanceled;

        private readonly SemaphoreSlim _signal;
        private readonly SemaphoreSlim _operationCompletedSignal;
        private readonly ILogger<IEaSieBackendAsyncOperation> _logger;

        public bool IsCompleted { get; private set; }

        public bool IsCanceled { get; private set; }

        public object OperationResult { get; private set; }

        public DefaultEaSieBackendOperation(ILogger<IEaSieBackendAsyncOperation> log)
        {
            // A maximum count of 1 means a second release before anyone waits throws
            // SemaphoreFullException.
            _signal = new SemaphoreSlim(0, 1);
            _operationCompletedSignal = new SemaphoreSlim(0, 1);
            this._logger = log;
        }

        public async Task StartBackendOperation(Func<SemaphoreSlim, Task> operation, CancellationToken cancellationToken)
        {
            try
            {
                // The delegate receives _operationCompletedSignal and may await it until
                // CompleteBackendOperation releases it.
                await operation(this._operationCompletedSignal);
            }
            catch (AggregateException ex)
            {
                // The escaped braces leave a literal {0} in the template, which the logger fills
                // with ex.
                this._logger.LogError($"caught {nameof(AggregateException)} in {nameof(this.StartBackendOperation)}. Details: {{0}}", ex);
                throw;
            }
        }

        public void CancelBackendOperation()
        {
            this.IsCompleted = false;
            this.IsCanceled = true;

            this.OperationResult = null;
            this.OperationCanceled?.Invoke(this, EventArgs.Empty);

            this.Dispose();
        }

        public void CompleteBackendOperation(object resultData)
        {
            IsCompleted = true;
            this.OperationResult = resultData;

            try
            {
                _signal.Release();
                // If _signal.Release throws, this release is skipped and only the log line below
                // runs.
                _operationCompletedSignal.Release();
            }
            catch (SemaphoreFullException)
            {
                this._logger.LogError($"SemaphoreFullException: signal:{_signal.CurrentCount}, _operationCompletedSignal:{_operationCompletedSignal.CurrentCount}");
            }

            // Raised even when a release failed, after IsCompleted and OperationResult are already
            // set.
            OperationCompleted?.Invoke(this, EventArgs.Empty);
        }

        public async Task WaitForCompletion(CancellationToken cancellationToken)
        {
            // Throws OperationCanceledException if cancellationToken is cancelled before
            // completion.
            await _signal.WaitAsync(cancellationToken);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _signal?.Dispose();
                _operationCompletedSignal?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DefaultEaSieBackendOperation()
        {
            // Dispose(false) releases nothing, since the semaphores are only disposed on the
            // disposing path.
            this.Dispose(false);
        }
    }
}
