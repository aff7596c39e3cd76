using System;
using System.Collections.Generic;
using System.Net.Http;
using Polly;
using Polly.Registry;
using Siemens.Welrator.eaSie.Core.Contracts;
namespace Siemens.Welrator.eaSie.Core
{
    /// <summary>
    /// Easie resiliency policies.
    /// </summary>
    internal class EasieResiliencyPolicies : IEasieResiliencyPolicies
    {
        /// <summary>
        /// Used only by GetIpcRetryTime to cap the exponent of the backoff.
        /// </summary>
        private const int DEFAULT_RETRY_ATTEMPTS = 5; // retry attempts
        private const int RETRY_EXPONENT_FACTOR = 2; // retry exponent base

        private const int RetryCount = 3; // number of times to attempt the HTTP call
        private const int IpcRetryCount = 10; // number of times to attempt the IPC Call
        private const int CircuitOpenEvent = 3; // number of failures before breaking the circuit
        private const int CircuitResetSeconds = 30; // number of seconds to prevent access to the circuit after opening
        private const int RetryBackoff = 200; // exponential backoff = RetryBackoff * (2^(retry - 1))
        private readonly IAsyncPolicies asyncPolicy;


        /// <summary>
        /// Gets the policy registry.
        /// </summary>
        /// <value>The policy registry.</value>
        public PolicyRegistry PolicyRegistry { get; private set; }

        private readonly List<IAsyncPolicy<HttpResponseMessage>> policies =
            new List<IAsyncPolicy<HttpResponseMessage>>();

        private readonly List<IAsyncPolicy> genericPolicies = new List<IAsyncPolicy>();

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Welrator.eaSie.Core.EasieResiliencyPolicies"/> class.
        /// </summary>
        /// <param name="asyncPolicies">Async policies.</param>
        public EasieResiliencyPolicies(IAsyncPolicies asyncPolicies)
        {
            asyncPolicy = asyncPolicies;
        }

        /// <summary>
        /// Sets the default policies.
        /// </summary>
        /// <returns>The default policies.</returns>
        /// <param name="name">Name.</param>
        public IEasieResiliencyPolicies SetDefaultPolicies(string name)
        {
            // Clearing first keeps a repeated call from stacking a second retry and breaker into
            // the wrap.
            policies.Clear();
            policies.Add(asyncPolicy.GetTransientPolicy(
                RetryCount));
            policies.Add(asyncPolicy.GetCircuitBreakerPolicies(
                CircuitOpenEvent, CircuitResetSeconds));
            // A fresh registry replaces any earlier one, so only the name from the latest Set call
            // stays registered. Default and IPC policies never coexist.
            PolicyRegistry = new PolicyRegistry
            {
                [name] = Policy.WrapAsync(policies.ToArray())
            };
            return this;
        }

        /// <summary>
        /// Sets the ipc policies.
        /// </summary>
        /// <returns>The ipc policies.</returns>
        /// <param name="name">Name.</param>
        /// <typeparam name="TException">The 1st type parameter.</typeparam>
        public IEasieResiliencyPolicies SetIpcPolicies<TException>(string name) where TException : Exception
        {
            genericPolicies.Clear();
            genericPolicies.Add(asyncPolicy.GetTransientGenericPolicy<TException>(
                IpcRetryCount, GetIpcRetryTime));
            genericPolicies.Add(asyncPolicy.GetCircuitBreakerGenericPolicies<TException>(
                CircuitOpenEvent, CircuitResetSeconds));
            PolicyRegistry = new PolicyRegistry
            {
                [name] = Policy.WrapAsync(genericPolicies.ToArray())
            };
            return this;
        }

        /// <summary>
        /// The exponent is capped at DEFAULT_RETRY_ATTEMPTS. Waits are 200, 400, 800 and 1600 ms,
        /// then 3200 ms for retry 5 and every later retry. With IpcRetryCount 10 that is 22200 ms
        /// in total.
        /// </summary>
        private static TimeSpan GetIpcRetryTime(int retry)
        {
            if (retry > DEFAULT_RETRY_ATTEMPTS)
                retry = DEFAULT_RETRY_ATTEMPTS;
            return TimeSpan.FromMilliseconds(Math.Pow(RETRY_EXPONENT_FACTOR, retry - 1) * RetryBackoff);
        }
    }
}
