using System;
using Microsoft.Extensions.Logging;
using Siemens.Welrator.eaSie.Core.Contracts;

namespace Siemens.Welrator.eaSie.Core
{
    /// <summary>
    /// Easie retry mechanism.
    /// </summary>
    internal class EasieRetryMechanism : IEasieRetryMechanism
    {
        private readonly IEasieResiliencyPolicies easieResiliencyPolicies;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Welrator.eaSie.Core.EasieRetryMechanism"/> class.
        /// </summary>
        /// <param name="logger">Logger.</param>
        public EasieRetryMechanism(ILogger logger)
        {
            easieResiliencyPolicies = new EasieResiliencyPolicies(
                new AsyncPolicies(logger));
        }

        /// <summary>
        /// Withs default ipc policies.
        /// </summary>
        /// <returns>The default ipc policies.</returns>
        /// <typeparam name="TException">The 1st type parameter.</typeparam>
        public IEasieRetryMechanism WithDefaultIpcPolicies<TException>() where TException : Exception
        {
            // This key is the one EasieRetryInvoker.ExecuteAsync looks up. Renaming either side
            // breaks the lookup at execution time.
            easieResiliencyPolicies.SetIpcPolicies<TException>(
                "EasieRetryInvoker");
            return this;
        }

        /// <summary>
        /// Build this instance.
        /// </summary>
        /// <returns>The build.</returns>
        public IEasieRetryInvoker Build()
        {
            // If WithDefaultIpcPolicies was not called first, the registry is null. The failure
            // then shows only when ExecuteAsync runs, not here.
            return new EasieRetryInvoker(
                easieResiliencyPolicies.PolicyRegistry);

        }
    }
}
