namespace eaSie.Interfaces
{
    using Microsoft.Extensions.Logging;

    /// <summary>
    ///     Which instance a dependency lookup fetches.
    /// </summary>
    public enum FetchTarget
    {
        /// <summary>The default of the Xamarin.Forms DependencyService.</summary>
        Default = -1,

        /// <summary>One instance shared by all callers.</summary>
        Singleton = 0,

        /// <summary>A new instance on each call.</summary>
        NewInstance = 1
    }

    /// <summary>
    ///     Registers the services of the app and looks them up.
    /// </summary>
    public interface IDependencyService
    {
        ILoggerFactory LoggerFactory { get; }

        /// <summary>
        /// Defaults to Singleton, so callers share one instance unless they ask for NewInstance.
        /// </summary>
        T Get<T>(FetchTarget fetchTarget = FetchTarget.Singleton) where T : class;

        /// <summary>
        /// Defaults to Singleton, like Get.
        /// </summary>
        T Resolve<T>(FetchTarget fetchTarget = FetchTarget.Singleton) where T : class;
    }
}
