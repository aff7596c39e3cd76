/*
 * Builds Polly async policies that wrap either HTTP calls or any code that throws a chosen
 * exception type. Two kinds are built: retries with a wait between attempts, and circuit breakers
 * that block calls for a fixed number of seconds after a run of failures. The HTTP variants handle
 * transient HTTP errors (HttpRequestException, 5xx and 408 responses) and carry keys from
 * PolicyKeys. The HTTP retry waits by the capped exponential rule in GetRetryTime, while the
 * generic retry uses a caller-supplied backoff. Every retry, break, reset and half-open transition
 * is logged through a logger that may be null.
 */
namespace Siemens.Welrator.eaSie.Core
{
    using System;
    using System.Globalization;
    using System.Net.Http;

    using Contracts;
    using Enum;

    using Microsoft.Extensions.Logging;

    using Polly;
    using Polly.Extensions.Http;

    internal class AsyncPolicies : IAsyncPolicies
    {
        /// <summary>
        /// May be null; every log call goes through ?., so a missing logger only silences logging
        /// and never fails a policy.
        /// </summary>
        private readonly ILogger logger;
        /// <summary>
        /// Caps the exponent used in GetRetryTime, not the number of retries, which callers pass in
        /// as retryCount.
        /// </summary>
        private const int DEFAULT_RETRY_ATTEMPTS = 5;

        public AsyncPolicies(ILogger logger)
        {
            this.logger = logger;
        }
        private const int RETRY_EXPONENT_FACTOR = 2;

        public IAsyncPolicy<HttpResponseMessage> GetTransientPolicy(int retryCount)
        {
            // retryCount retries follow the first attempt; before each one Polly passes the
            // 1-based retry number to GetRetryTime to get the wait.
            var policy = HttpPolicyExtensions
                .HandleTransientHttpError()
                .WaitAndRetryAsync(retryCount, GetRetryTime,
                    OnRetry);

            return policy.WithPolicyKey(PolicyKeys.HttpTransientPolicy.ToString());
        }

        public IAsyncPolicy<HttpResponseMessage> GetCircuitBreakerPolicies(int eventsAllowedBeforeBreaking, int secondsOfBreak)
        {
            // After eventsAllowedBeforeBreaking consecutive handled failures the circuit opens for
            // secondsOfBreak seconds; then one trial call goes through (OnHalfOpen), and its
            // success closes the circuit again (OnReset).
            var policy = HttpPolicyExtensions
                .HandleTransientHttpError()
                .CircuitBreakerAsync(eventsAllowedBeforeBreaking,
                    TimeSpan.FromSeconds(secondsOfBreak),
                    OnBreak,
                    OnReset, OnHalfOpen);

            return policy.WithPolicyKey(PolicyKeys.HttpCircuitBreakerPolicy.ToString());
        }

        public IAsyncPolicy GetTransientGenericPolicy<TException>(int retryCount, Func<int, TimeSpan> backoff) where TException : Exception
        {
            // backoff receives the 1-based retry number and returns the wait, so the caller fully
            // controls the delay between attempts.
            var policy = Polly.Policy.Handle<TException>()
                .WaitAndRetryAsync(retryCount, backoff,
                    OnGenericRetry);

            return policy;
        }

        public IAsyncPolicy GetCircuitBreakerGenericPolicies<TException>(int eventsAllowedBeforeBreaking, int secondsOfBreak) where TException : Exception
        {
            var policy = Polly.Policy.Handle<TException>()
                .CircuitBreakerAsync(eventsAllowedBeforeBreaking,
                    TimeSpan.FromSeconds(secondsOfBreak),
                    OnGenericBreak,
                    OnReset, OnHalfOpen);

            return policy.WithPolicyKey(PolicyKeys.HttpCircuitBreakerPolicy.ToString());
        }

        /// <summary>
        /// Example: retries 1 to 5 wait 1, 2, 4, 8 and 16 seconds; retry 7 is clamped to 5 and also
        /// waits 16 seconds, so no wait ever exceeds 16 seconds.
        /// </summary>
        private static TimeSpan GetRetryTime(int retry)
        {
            if (retry > DEFAULT_RETRY_ATTEMPTS)
            {
                retry = DEFAULT_RETRY_ATTEMPTS;
            }

            return TimeSpan.FromSeconds(Math.Pow(RETRY_EXPONENT_FACTOR, retry - 1));
        }

        private void OnHalfOpen()
        {
            this.logger?.LogInformation("Circuit is half open. Next call is a trial");
        }

        private void OnReset()
        {
            this.logger?.LogInformation("Circuit closed. Request will be allowed.");
        }

        private void OnBreak(DelegateResult<HttpResponseMessage> result, TimeSpan duration)
        {
            // The outcome's response object is logged as the second value; it is null when the
            // break was caused by an exception instead of a response.
            this.logger?.LogWarning("Circuit opened. Request will not flow. Timespan: {0}, Status Code: {1}", duration, result.Result);
        }

        private void OnGenericBreak(Exception result, TimeSpan duration)
        {
            this.logger?.LogWarning(exception: result, message: "Circuit opened. Request will not flow. Timespan: {0}", duration);
        }

        private void OnRetry(DelegateResult<HttpResponseMessage> result, TimeSpan duration)
        {
            this.logger?.LogWarning(result.Exception,
                string.Format(CultureInfo.InvariantCulture, "Request failed. Retry in progress. Timespan: {0}", duration));
        }

        private void OnGenericRetry(Exception result, TimeSpan duration)
        {
            this.logger?.LogWarning(exception: result,
                message: string.Format(CultureInfo.InvariantCulture, "Request failed. Retry in progress. Timespan: {0}", duration));
        }
    }
}
