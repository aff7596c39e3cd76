using System;
using System.Net.Http;
using Polly;

namespace Siemens.Welrator.eaSie.Core.Contracts
{
    /// <summary>
    /// Provides methods to calculate Http transient policies
    /// </summary>
    internal interface IAsyncPolicies
    {
        /// <summary>
        /// Gets the transient policy.
        /// </summary>
        /// <returns>The transient policy.</returns>
        /// <param name="retryCount">Retry count.</param>
        IAsyncPolicy<HttpResponseMessage> GetTransientPolicy(int retryCount);

        /// <summary>
        /// Gets the circuit breaker policies.
        /// </summary>
        /// <returns>The circuit breaker policies.</returns>
        /// <param name="eventsAllowedBeforeBreaking">Events allowed before breaking.</param>
        /// <param name="secondsOfBreak">Seconds of break.</param>
        IAsyncPolicy<HttpResponseMessage> GetCircuitBreakerPolicies(int eventsAllowedBeforeBreaking, int secondsOfBreak);

        /// <summary>
        /// Gets the transient generic policies.
        /// </summary>
        /// <returns>The transient generic policy.</returns>
        /// <param name="retryCount">Retry count.</param>
        /// <param name="backoff">Backoff.</param>
        /// <typeparam name="TException">The 1st type parameter.</typeparam>
        IAsyncPolicy GetTransientGenericPolicy<TException>(int retryCount, Func<int, TimeSpan> backoff) where TException : Exception;

        /// <summary>
        /// Gets the circuit breaker generic policies.
        /// </summary>
        /// <returns>The circuit breaker generic policies.</returns>
        /// <param name="eventsAllowedBeforeBreaking">Events allowed before breaking.</param>
        /// <param name="secondsOfBreak">Seconds of break.</param>
        /// <typeparam name="TException">The 1st type parameter.</typeparam>
        IAsyncPolicy GetCircuitBreakerGenericPolicies<TException>(int eventsAllowedBeforeBreaking, int secondsOfBreak) where TException : Exception;

    }
}
