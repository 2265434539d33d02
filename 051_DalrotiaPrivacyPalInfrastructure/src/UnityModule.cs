using System;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Infrastructure.Common {
    /// <summary>
    /// The prism plugin model is based on the modular model by the 
    /// Prism framework from Microsoft. Every module implements the
    /// IModule interface.
    /// </summary>
    public abstract class UnityModule : IModule {

        /// <summary>
        /// Set by Unity property injection; stays null when the module is created without the
        /// container.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        public abstract void Initialize();
        
        /// <summary>
        /// Useful when we want to register all subtypes from that TFrom point on a base class.
        /// It also only registers those subtypes, or better the services provided by subtypes,
        /// which have not been registered before.
        /// </summary>
        /// <typeparam name="TFrom">Base class, all subtypes will be registered to serve a service of type TFrom</typeparam>
        public void Register<TFrom>(bool useLifetimeManager = true) {
            // GetCallingAssembly scans the assembly that called Register, normally the derived
            // module, not this library.
            var subtypes = from t in Assembly.GetCallingAssembly().GetTypes()
                           where typeof(TFrom).IsAssignableFrom(t) && !t.IsAbstract
                           select t;
            foreach(Type type in subtypes) {
                // Keys use the short type name, so types with the same name in different
                // namespaces share one key, and only the first one found is registered.
                if(!Container.IsRegistered(typeof(TFrom), type.Name)) {
                    LifetimeManager lfm = null;
                    if(useLifetimeManager) {
                        // One shared instance for each name, owned by the container; the else
                        // branch creates a new instance on every resolve.
                        lfm = new ContainerControlledLifetimeManager();
                    }
                    else {
                        lfm = new TransientLifetimeManager();
                    }
                    Container.RegisterType(typeof(TFrom), type, type.Name, lfm);
                }
            }
        }

        /// <summary>
        /// Registers all derived types, which implement the interface TTo,
        /// to be registered as services for the type TFrom (an interface type in most cases)
        /// </summary>
        /// <typeparam name="TFrom">an interface type</typeparam>
        /// <typeparam name="TTo">an interface type, which is implemented by some of the derived types from TFrom</typeparam>
        public void Register<TFrom, TTo>(bool useLifetimeManager = true) {
            // Keeps types that implement both TFrom and TTo; the registration is still made under
            // TFrom.
            var subtypes = from t in Assembly.GetCallingAssembly().GetTypes()
                           where typeof(TTo).IsAssignableFrom(t) &&
                           typeof(TFrom).IsAssignableFrom(t) && !t.IsAbstract
                           select t;
            // Unlike Register<TFrom>, nothing checks for an earlier registration, so an existing
            // mapping with the same name is replaced.
            foreach(Type type in subtypes) {
                LifetimeManager lfm = null;
                if(useLifetimeManager) {
                    lfm = new ContainerControlledLifetimeManager();
                }
                else {
                    lfm = new TransientLifetimeManager();
                }
                Container.RegisterType(typeof(TFrom), type, type.Name, lfm);
            }
        }
    }
}
