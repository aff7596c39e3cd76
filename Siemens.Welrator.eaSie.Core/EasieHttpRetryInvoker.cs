using System;
using System.Net.Http;
using System.Threading.Tasks;
using Polly;
using Polly.Registry;
using Polly.Retry;
using Polly.Wrap;
using Siemens.Welrator.eaSie.Core.Contracts;

namespace Siemens.Welrator.eaSie.Core
{
    /// <summary>
    /// Easie http retry invoker.
    /// </summary>
    public class EasieHttpRetryInvoker : IEasieHttpRetryInvoker
    {
        /// <summary>
        /// Both overloads look up the policy stored under the key "EasieHttpRetryInvoker".
        /// </summary>
        private readonly PolicyRegistry policyRegistry;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Welrator.eaSie.Core.EasieHttpRetryInvoker"/> class.
        /// </summary>
        /// <param name="policyRegistry">Policy registry.</param>
        public EasieHttpRetryInvoker(PolicyRegistry policyRegistry)
        {
            this.policyRegistry = policyRegistry;
        }

        /// <summary>
        /// Executes the async.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="action">Action.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public async Task<T> ExecuteAsync<T>(Func<Task<T>> action)
        {
            // The registered http policies handle HttpResponseMessage results only: other result types run without them.
            if (policyRegistry.Get<IsPolicy>("EasieHttpRetryInvoker") is AsyncPolicyWrap<T> policy)
            {
                return await policy.ExecuteAsync(action);
            }

            // If the registered policy is not an AsyncPolicyWrap<T>, the action runs exactly once
            // with no retry.
            return await action();

        }

        /// <summary>
        /// Executes the async.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="action">Action.</param>
        public async Task ExecuteAsync(Func<Task<HttpResponseMessage>> action)
        {
            // This overload has no fallback. The entry must be an
            // AsyncPolicyWrap<HttpResponseMessage>. The response is awaited and then dropped.
            await policyRegistry.Get<AsyncPolicyWrap<HttpResponseMessage>>(
                "EasieHttpRetryInvoker").ExecuteAsync(action);
        }
    }
}
