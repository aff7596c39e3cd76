using System.Collections.Generic;
using System.Reflection;

namespace eaSieAppPlatforms.Interfaces
{
    /// <summary>
    /// Platform container: names the assemblies to scan and registers the platform services.
    /// </summary>
    public interface IServiceContainer
    {
        IEnumerable<Assembly> GetListDependencyInjectionAssemblies();

        /// <summary>
        /// The container is passed as object, so this interface depends on no particular container
        /// library.
        /// </summary>
        void RegisterServices(object container);
    }
}
