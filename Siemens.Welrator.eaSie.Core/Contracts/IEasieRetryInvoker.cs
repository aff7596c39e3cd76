using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Siemens.Welrator.eaSie.Core.Contracts
{
    /// <summary>
    /// Easie retry invoker.
    /// </summary>
    internal interface IEasieRetryInvoker
    {
        /// <summary>
        /// Executes the async.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="action">Action.</param>
        Task ExecuteAsync(Func<Task> action);

    }
}
