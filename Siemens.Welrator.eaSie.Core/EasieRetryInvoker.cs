using System;
using System.Net.Http;
using System.Threading.Tasks;
using Polly.Registry;
using Polly.Retry;
using Polly.Wrap;
using Siemens.Welrator.eaSie.Core.Contracts;

namespace Siemens.Welrator.eaSie.Core
{
    /// <summary>
    /// Easie retry invoker.
    /// </summary>
    internal class EasieRetryInvoker : IEasieRetryInvoker
    {
        private readonly PolicyRegistry policyRegistry;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Welrator.eaSie.Core.EasieRetryInvoker"/> class.
        /// </summary>
        /// <param name="policyRegistry">Policy registry.</param>
        public EasieRetryInvoker(PolicyRegistry policyRegistry)
        {
            this.policyRegistry = policyRegistry;
        }

        /// <summary>
        /// Execut the passed action async.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="action">Action.</param>
        public async Task ExecuteAsync(Func<Task> action)
        {
            // The key must match the name passed to SetIpcPolicies in EasieRetryMechanism. Get
            // throws if the key is absent, and the cast needs a non-generic policy wrap.
            await policyRegistry.Get<AsyncPolicyWrap>(
                "EasieRetryInvoker").ExecuteAsync(action);
        }
    }
}
