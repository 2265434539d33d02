/*
 * Base class for Prism modules that register concrete types from the calling assembly into an
 * injected Unity container. Each type is registered under its simple type name, with either a
 * per-container singleton or a transient lifetime. The Container property is filled by Unity's
 * property injection, so the container must build the module before Register runs.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public abstract class UnityModule : Microsoft.Practices.Prism.Modularity.IModule
    {
        #region abstract methods

        public abstract void Initialize();

        #endregion

        [Microsoft.Practices.Unity.Dependency]
        public Microsoft.Practices.Unity.IUnityContainer Container { get; set; }

        //useLifetimeManager == true => singleton
        //useLifetimeManager == false => transient
        public void Register<TFrom>(bool useLifetimeManager = true)
        {
            // GetCallingAssembly scans the assembly of the calling code, which is the subclass's
            // module only when called from it. Abstract types and interfaces are left out.
            foreach (Type l_type in Assembly.GetCallingAssembly().GetTypes().Where(t => typeof(TFrom).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract))
            {
                // An already registered name is skipped, so when two types share a simple name in
                // different namespaces, only the first one found is registered.
                if (!Container.IsRegistered(typeof(TFrom), l_type.Name))
                {
                    LifetimeManager l_scope = null;
                    if (useLifetimeManager)
                    {
                        l_scope = new ContainerControlledLifetimeManager();
                    }
                    else
                    {
                        l_scope = new TransientLifetimeManager();
                    }
                    // Example: FooView and BarView implementing IView become named mappings that
                    // can be resolved with Resolve<IView>("FooView").
                    Container.RegisterType(typeof(TFrom), l_type, l_type.Name, l_scope);
                }
            }
        }

        //useLifetimeManager == true => singleton
        //useLifetimeManager == false => transient
        public void Register<TFrom, TTo>(bool useLifetimeManager = true)
        {
            // Keeps types assignable to both TFrom and TTo but maps them from TFrom. There is no
            // existence check, so repeated calls register the same names again.
            foreach (Type l_type in Assembly.GetCallingAssembly().GetTypes().Where(t => typeof(TTo).IsAssignableFrom(t) && typeof(TFrom).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract))
            {
                LifetimeManager l_scope = null;
                if (useLifetimeManager)
                {
                    l_scope = new ContainerControlledLifetimeManager();
                }
                else
                {
                    l_scope = new TransientLifetimeManager();
                }
                Container.RegisterType(typeof(TFrom), l_type, l_type.Name, l_scope);
            }
        }

    }
}
