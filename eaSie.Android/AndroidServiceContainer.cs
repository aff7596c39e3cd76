/*
 * Adds Android implementations of the file provider and browser services to a TinyIoC container,
 * after the base container has made its own registrations. Each service is built once, when it is
 * first resolved, and the same instance is returned from then on.
 */
using eaSieAppPlatforms;
using global::Android.App;
using Microsoft.Extensions.FileProviders;
using selnoVik;
using System;
using System.Collections.Generic;
using System.Reflection;
using TinyIoC;
using IdentityModel.OidcClient.Browser;
using eaSie.Services;


namespace eaSie.Droid
{
    public class AndroidServiceContainer : AbstractBaseServiceContainer
    {
        /// <summary>
        /// Wrapped in Lazy so nothing is created until first resolution; the factories registered
        /// below hand back this one instance on every call.
        /// </summary>
        private readonly Lazy<IFileProvider> fileProviderInst;
        private readonly Lazy<IBrowser> browserInst;

        /// <summary>
        /// Only this platform assembly is offered for dependency injection scanning.
        /// </summary>
        public override IEnumerable<Assembly> GetListDependencyInjectionAssemblies()
        {
            var ret = new List<Assembly>();
            ret.Add(typeof(AndroidServiceContainer).Assembly);
            return ret;
        }
        public AndroidServiceContainer() : base(true, true)
        {
            this.fileProviderInst = new Lazy<IFileProvider>(() =>
            {
                return new briteTor.AndroidAppFileProvider();
            });
            this.browserInst = new Lazy<IBrowser>(() =>
            {
                return new WebAuthenticatorBrowser();
            });
        }

        public override void RegisterServices(object container)
        {
            base.RegisterServices(container);
            // Any other container type keeps only the base registrations; the Android services are
            // skipped and a message goes to standard error.
            if (container is TinyIoCContainer tinyIoCContainer)
            {
                tinyIoCContainer.Register<IFileProvider>((cont, p) =>
                {
                    return this.fileProviderInst.Value;
                });
                tinyIoCContainer.Register<IBrowser>((cont, p) =>
                {
                    return this.browserInst.Value;
                });
            }
            else
            {
                System.Console.Error.WriteLine($"Unexpected container type {container?.GetType()}. Cannot register android platform services.");
            }
        }


    }
}
