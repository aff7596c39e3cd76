using System;
using Siemens.Welrator.eaSie.Core.Contracts;

namespace Siemens.Welrator.eaSie.Core.Contracts
{
    /// <summary>
    /// Easie retry mechanism.
    /// </summary>
    internal interface IEasieRetryMechanism
    {
        /// <summary>
        /// Withs the default IPC policies.
        /// </summary>
        /// <returns>The default IPC policies.</returns>
        /// <typeparam name="TException">The 1st type parameter.</typeparam>
        IEasieRetryMechanism WithDefaultIpcPolicies<TException>() where TException : Exception;

        /// <summary>
        /// Build this instance.
        /// </summary>
        /// <returns>The build.</returns>
        IEasieRetryInvoker Build();
    }
}
