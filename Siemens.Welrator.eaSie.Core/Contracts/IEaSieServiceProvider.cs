using Microsoft.Extensions.Configuration;
using System;

namespace Siemens.Welrator.eaSie.Core.Contracts
{
    /// <summary>
    /// Encapsulates all information required to instantiate a hosted service application.
    /// </summary>
    public interface IEasieServiceProvider
    {
        /// <summary>
        /// Gets the eaSie ServiceProvider to support instance resolution.
        /// </summary>
        IServiceProvider ServiceProvider { get; }
        /// <summary>
        /// The interface does not tie this container to ServiceProvider, so each implementation
        /// decides how the two relate.
        /// </summary>
        IDependencyServiceContainer ServiceContainer { get;}
        /// <summary>
        /// Gets the <see cref="IConfigurationBuilder"/> encapsulating app configurations.
        /// </summary>
        IConfigurationBuilder ConfigurationBuilder { get; }

        /// <summary>
        /// This and Clear return nothing; callers see the effect only through the properties.
        /// </summary>
        void CreateServiceProvider();

        void Clear();
    }
}
