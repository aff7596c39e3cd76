/*
 * Hands out one shared HttpClient per base address, creating it on the first request and reusing
 * it for every later request with the same string. Each new client sends the default credentials
 * of the current user. When AllowUnsafeConnections is set, it also gets a certificate callback
 * that logs certificate details for failing TLS checks. Lookup and creation run under a lock, and
 * Dispose disposes every cached client and empties the cache.
 */
namespace Siemens.Welrator.eaSie.Core
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;

    using Contracts;

    using Microsoft.Extensions.Logging;

    public class EasieHttpClientFactory : IEasieHttpClientFactory
    {
        /// <summary>
        /// Static, so this one lock is shared by all factory instances and serializes GetClient
        /// across all of them, not just within one.
        /// </summary>
        private static readonly object LockObject = new object();
        /// <summary>
        /// Keyed by the exact address string with the default case-sensitive comparer, so addresses
        /// that differ only in case or a trailing slash get separate clients.
        /// </summary>
        private readonly Lazy<Dictionary<string, HttpClient>> httpClients = new Lazy<Dictionary<string, HttpClient>>(() =>new Dictionary<string, HttpClient>());
        private bool disposed;
        private readonly ILogger logger;

        /// <summary>
        /// Read only when a client is created, so changing it later does not affect clients already
        /// in the cache.
        /// </summary>
        public bool AllowUnsafeConnections { get; set; }

        public EasieHttpClientFactory(ILogger<IEasieHttpClientFactory> logger)
            : this(false, logger)
        {
        }

        public EasieHttpClientFactory(bool allowUnsafeConnections, ILogger<IEasieHttpClientFactory> log)
        {
            AllowUnsafeConnections = allowUnsafeConnections;
            logger = log;
        }

        public HttpClient GetClient(string baseApiAddress)
        {
            if (string.IsNullOrEmpty(baseApiAddress))
            {
                // An empty string is also reported with ArgumentNullException.
                throw new ArgumentNullException(nameof(baseApiAddress), "Base API Address can not be empty / null.");
            }

            HttpClient httpClient;

            // Multi thread lock to avoid concurrent request for the same base address.
            lock (LockObject)
            {
                // Do we already have this http client created ?
                if (httpClients.Value.ContainsKey(baseApiAddress))
                {
                    httpClient = httpClients.Value[baseApiAddress];
                }
                else
                {
                    var httpClientHandler = new HttpClientHandler { UseDefaultCredentials = true };
                    if (AllowUnsafeConnections)
                    {
                        httpClientHandler.ServerCertificateCustomValidationCallback =
                            (sender, certificate, chain, errors) =>
                            {
                                // Checks without errors pass at once; only failing checks reach
                                // ServerCertificateCustomValidation.
                                if (errors == SslPolicyErrors.None)
                                {
                                    return true;
                                }

                                return ServerCertificateCustomValidation(sender, certificate, errors);
                            };
                    }

                    httpClient = new HttpClient(httpClientHandler) { BaseAddress = new Uri(baseApiAddress) };

                    // Recycle pooled connections after one minute.
                    ServicePointManager.FindServicePoint(new Uri(baseApiAddress)).ConnectionLeaseTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;

                    httpClients.Value.Add(baseApiAddress, httpClient);
                }
            }

            return httpClient;
        }

        private bool ServerCertificateCustomValidation(HttpRequestMessage requestMessage, X509Certificate certificate, SslPolicyErrors sslErrors)
        {
            if (sslErrors != SslPolicyErrors.None)
            {
                // The request URI and certificate fields are logged at debug level, and the error
                // flags at error level.
                logger?.LogDebug($"SSL Problems: Requested URI: {requestMessage?.RequestUri}");
                logger?.LogDebug("SSL Problems: Effective date: " + certificate?.GetEffectiveDateString());
                logger?.LogDebug("SSL Problems: Exp date: " + certificate?.GetExpirationDateString());
                logger?.LogDebug("SSL Problems: Issuer: " + certificate?.Issuer);
                logger?.LogDebug("SSL Problems: Subject: " + certificate?.Subject);
                logger?.LogError($"SSL Errors: {sslErrors}");
            }

            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed && disposing)
            {
                // Reading Value here creates an empty dictionary if no client was ever requested,
                // so disposing an unused factory just loops over nothing.
                foreach (var httpClient in httpClients.Value.Values)
                {
                    httpClient.Dispose();
                }

                httpClients.Value.Clear();
            }

            this.disposed = true;
        }
    }
}
