/*
 * Base for Prism modules that receive a Unity container through property injection and register
 * concrete types found by reflection. Each Register overload scans the calling assembly for
 * non-abstract, non-interface classes assignable to the requested types. It registers each one
 * under its own type name as a container-held singleton or as transient.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using System.Linq;
using System.Reflection;

namespace Dalrotia.GameBooster.Infrastructure.Common
{
    public abstract class UnityModule : IModule
    {
        #region IModule Members

        public abstract void Initialize();

        [Dependency]
        public IUnityContainer Container { get; set; }

        public void Register<TFrom>(bool useLifetimeManager = true)
        {
            // GetCallingAssembly scans the assembly of the method that called Register, not the
            // assembly of this base class.
            var types = Assembly.GetCallingAssembly().GetTypes().Where(t => typeof(TFrom).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);
            var fromType = typeof(TFrom);
            foreach (var type in types)
            {
                // Names already registered for TFrom are skipped, so repeated calls don't replace
                // an earlier registration.
                if (!Container.IsRegistered(fromType, type.Name))
                {
                    LifetimeManager lt = null;
                    if (useLifetimeManager)
                    {
                        // ContainerControlledLifetimeManager keeps one instance per registration
                        // for the container's lifetime.
                        lt = new ContainerControlledLifetimeManager();
                    }
                    else
                    {
                        lt = new TransientLifetimeManager();
                    }

                    Container.RegisterType(fromType, type, type.Name, lt);
                }
            }
        }

        public void Register<TFrom, TTo>(bool useLifetimeManager = true)
        {
            // A type must be assignable to both TFrom and TTo, but it is registered only under
            // TFrom; there is no IsRegistered check here, so an existing registration with the
            // same name is replaced.
            var types = Assembly.GetCallingAssembly().GetTypes().Where(t => typeof(TTo).IsAssignableFrom(t) && typeof(TFrom).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);
            var fromType = typeof(TFrom);
            foreach (var type in types)
            {
                LifetimeManager lt = null;
                if (useLifetimeManager)
                {
                    lt = new ContainerControlledLifetimeManager();
                }
                else
                {
                    lt = new TransientLifetimeManager();
                }

                Container.RegisterType(fromType, type, type.Name, lt);
            }
        }

        #endregion
    }
}
