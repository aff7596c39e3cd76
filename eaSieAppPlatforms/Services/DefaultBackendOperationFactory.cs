/*
 * Keeps named DefaultEaSieBackendOperation instances in a ConcurrentDictionary so callers on
 * different threads can create, share and remove operations by name. Each operation gets its own
 * logger from the injected ILoggerFactory. Removing an operation also disposes it.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using eaSieAppPlatforms.Interfaces;

namespace eaSieAppPlatforms.Services
{
    public class DefaultBackendOperationFactory : IBackendOperationFactory
    {
        private readonly ConcurrentDictionary<string, IEaSieBackendAsyncOperation> backendOperations;
        private readonly ILoggerFactory loggerFactory;

        public DefaultBackendOperationFactory(ILoggerFactory loggerFactory)
        {
            backendOperations = new ConcurrentDictionary<string, IEaSieBackendAsyncOperation>();
            this.loggerFactory = loggerFactory;
        }

        /// <summary>
        /// The operation is built before TryAdd, so a name already in use throws
        /// InvalidOperationException and the new instance is dropped.
        /// </summary>
        public IEaSieBackendAsyncOperation CreateOperation(string name)
        {
            var newOp = new DefaultEaSieBackendOperation(this.loggerFactory.CreateLogger<IEaSieBackendAsyncOperation>());

            if (!backendOperations.TryAdd(name, newOp))
            {
                throw new InvalidOperationException($"Cannot create backendoperation '{name}'");
            }

            return newOp;
        }

        public IEaSieBackendAsyncOperation GetOrCreateOperation(string name)
        {
            // Fast path: an existing operation is returned without building a logger.
            if (backendOperations.TryGetValue(name, out IEaSieBackendAsyncOperation backendAsyncOperation))
            {
                return backendAsyncOperation;
            }

            // If two threads race, the factory may run twice, but GetOrAdd returns the single
            // stored operation to both.
            return backendOperations.GetOrAdd(name, newName => new DefaultEaSieBackendOperation(this.loggerFactory.CreateLogger<IEaSieBackendAsyncOperation>()));
        }

        /// <summary>
        /// Returns true only when an operation was actually removed; it is disposed, so anyone
        /// still holding it sees disposed semaphores.
        /// </summary>
        public bool RemoveOperation(string name)
        {
            backendOperations.TryRemove(name, out IEaSieBackendAsyncOperation op);
            bool result = op != null;

            if (op is IDisposable disposableOp)
            {
                disposableOp.Dispose();
            }

            return result;
        }
    }
}
