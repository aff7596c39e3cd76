/*
 * Wraps TinyIoC's process-wide Current container: Register auto-registers the given assemblies and
 * runs optional platform registrations, JoinContainerRegistry lets an IServiceContainer add its
 * services, and Resolve looks types up. Register must run first, since Container is null until
 * then.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using eaSieAppPlatforms.Interfaces;
using TinyIoC;

namespace eaSieAppPlatforms
{
    public class AppContainer
    {
        TinyIoCContainer Container { get; set; }

        public void Register(IEnumerable<Assembly> assemblies, RegisterPlatformImplementations optionalRegistrations)
        {
            // Current is shared, so every AppContainer instance works on the same registrations.
            Container = TinyIoCContainer.Current;
            Container.AutoRegister(assemblies);

            optionalRegistrations?.Invoke(Container);
        }

        public void JoinContainerRegistry(IServiceContainer srvCont)
        {
            srvCont?.RegisterServices(this.Container);
        }

        public bool Resolve(Type type, out object resolvedObj)
        {
            // With FailUnregisteredAndNameNotFound an unregistered type reports false instead of
            // being constructed automatically.
            if (Container.CanResolve(type, ResolveOptions.FailUnregisteredAndNameNotFound))
            {
                resolvedObj = Container.Resolve(type);
                return true;
            }

            resolvedObj = null;
            return false;
        }

        public delegate void RegisterPlatformImplementations(TinyIoCContainer container);
    }
}
