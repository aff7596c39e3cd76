using Microsoft.Extensions.Logging;
using Siemens.Welrator.eaSie.Core.Contracts;

namespace Siemens.Welrator.eaSie.Core
{
    /// <summary>
    /// Easie http retry mechanism.
    /// </summary>
    public class EasieHttpRetryMechanism : IEasieHttpRetryMechanism
    {
        private readonly IEasieResiliencyPolicies easieResiliencyPolicies;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Welrator.eaSie.Core.EasieHttpRetryMechanism"/> class.
        /// </summary>
        /// <param name="logger">Logger.</param>
        public EasieHttpRetryMechanism(ILogger<IEasieHttpRetryMechanism> logger)
        {
            // Each mechanism builds its own policy objects, so circuit-breaker state is never
            // shared between two mechanism instances.
            easieResiliencyPolicies = new EasieResiliencyPolicies(
                new AsyncPolicies(logger));
        }

        /// <summary>
        /// Withs the default policies.
        /// </summary>
        /// <returns>The default policies.</returns>
        public IEasieHttpRetryMechanism WithDefaultPolicies()
        {
            // The wrapped retry and circuit-breaker policy is stored in the registry under this
            // key.
            easieResiliencyPolicies.SetDefaultPolicies(
                "EasieHttpRetryInvoker");
            return this;
        }

        /// <summary>
        /// Build this instance.
        /// </summary>
        /// <returns>The build.</returns>
        public IEasieHttpRetryInvoker Build()
        {
            // Calling Build before WithDefaultPolicies passes a null registry, because
            // PolicyRegistry is only set there.
            return new EasieHttpRetryInvoker(
                easieResiliencyPolicies.PolicyRegistry);
            
        }
    }
}
