namespace Siemens.Welrator.eaSie.Core.Contracts
{
    /// <summary>
    /// Easie http retry mechanism.
    /// </summary>
    public interface IEasieHttpRetryMechanism
    {
        /// <summary>
        /// Withs default policies.
        /// </summary>
        /// <returns>The default policies.</returns>
        IEasieHttpRetryMechanism WithDefaultPolicies();

        /// <summary>
        /// Build this instance.
        /// </summary>
        /// <returns>The build.</returns>
        IEasieHttpRetryInvoker Build();
    }
}
