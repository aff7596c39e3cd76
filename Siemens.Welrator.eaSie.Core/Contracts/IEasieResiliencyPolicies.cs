using System;
using Polly.Registry;

namespace Siemens.Welrator.eaSie.Core.Contracts
{
    /// <summary>
    /// Easie resiliency policies.
    /// </summary>
    internal interface IEasieResiliencyPolicies
    {
        /// <summary>
        /// Gets the policy registry.
        /// </summary>
        /// <value>The policy registry.</value>
        PolicyRegistry PolicyRegistry { get; }

        /// <summary>
        /// Sets the default policies.
        /// </summary>
        /// <returns>The default policies.</returns>
        /// <param name="name">Name.</param>
        IEasieResiliencyPolicies SetDefaultPolicies(string name);

        /// <summary>
        /// Sets the ipc policies.
        /// </summary>
        /// <returns>The ipc policies.</returns>
        /// <param name="name">Name.</param>
        /// <typeparam name="TException">The 1st type parameter.</typeparam>
        IEasieResiliencyPolicies SetIpcPolicies<TException>(string name) where TException : Exception;
    }
}
