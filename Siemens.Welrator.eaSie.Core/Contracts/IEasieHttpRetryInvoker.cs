using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Siemens.Welrator.eaSie.Core.Contracts
{
    /// <summary>
    /// Easie http retry invoker.
    /// </summary>
    public interface IEasieHttpRetryInvoker
    {
        /// <summary>
        /// Executes the async.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="action">Action listed from the policies.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        Task<T> ExecuteAsync<T>(Func<Task<T>> action);

        /// <summary>
        /// Executes the async.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="action">Action listed from the policies.</param>
        Task ExecuteAsync(Func<Task<HttpResponseMessage>> action);

    }
}
