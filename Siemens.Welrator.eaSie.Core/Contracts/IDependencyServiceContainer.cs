using System;
using System.Reflection;
using LightInject;
using Siemens.Welrator.eaSie.Core.Enum;

namespace Siemens.Welrator.eaSie.Core.Contracts
{
    /// <summary>
    /// Dependency service container.
    /// </summary>
    public interface IDependencyServiceContainer : IDisposable
    {
        /// <summary>
        /// Gets the service provider.
        /// </summary>
        /// <value>The service provider.</value>
        IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Registers services of the specified type in the service container.
        /// </summary>
        /// <returns>The register.</returns>
        /// <typeparam name="TService">The 1st type parameter.</typeparam>
        /// <typeparam name="TImplementation">The 2nd type parameter.</typeparam>
        /// <param name="lifeTime">Life time of created object.</param>
        void Register<TService, TImplementation>(LifeTime lifeTime)
                                where TImplementation : TService;

        /// <summary>
        /// Registers the singleton.
        /// </summary>
        /// <typeparam name="TService">The 1st type parameter.</typeparam>
        /// <typeparam name="TImplementation">The 2nd type parameter.</typeparam>
        void RegisterSingleton<TService, TImplementation>()
                                where TImplementation : TService;

        /// <summary>
        /// Registers the with factory.
        /// </summary>
        /// <typeparam name="TFactory">The 1st type parameter.</typeparam>
        /// <typeparam name="TParameterType">The 2nd type parameter.</typeparam>
        /// <typeparam name="TService">The 3rd type parameter.</typeparam>
        /// <param name="implementingType">Implementing type.</param>
        void RegisterWithFactory<TFactory, TParameterType, TService>(Type implementingType);

        /// <summary>
        /// Registers the specified serviceType, implementingType and lifeTime in the service container.
        /// </summary>
        /// <returns>The register.</returns>
        /// <param name="serviceType">Service type.</param>
        /// <param name="implementingType">Implementing type.</param>
        /// <param name="lifeTime">Life time of created object.</param>
        void Register(Type serviceType, Type implementingType, LifeTime lifeTime);

        /// <summary>
        /// Registers a constructor parameter inside the service container without replacing the propery type.
        /// </summary>
        /// <typeparam name="TService">The 1st type parameter.</typeparam>
        /// <typeparam name="TImplementation">The 2nd type parameter.</typeparam>
        /// <typeparam name="TParameter">The 3rd type parameter.</typeparam>
        /// <param name="parameter">Parameter.</param>
        void RegisterConstructorDependency<TService, TImplementation, TParameter>(TParameter parameter);

        /// <summary>
        /// Registers a constructor parameter inside the service container.
        /// </summary>
        /// <typeparam name="TDependency">The 1st type parameter.</typeparam>
        /// <param name="factory">Factory.</param>
        void RegisterConstructorDependency<TDependency>(Func<IServiceFactory, ParameterInfo, object[], TDependency> factory);

        /// <summary>
        /// Registers a singleton in the service container.
        /// </summary>
        /// <returns>The register.</returns>
        /// <param name="implementation">Implementation.</param>
        /// <typeparam name="TService">The 1st type parameter.</typeparam>
        void Register<TService>(TService implementation);
    }
}
