/*
 * Prism module base that registers implementations, found by reflection, into a Unity container
 * injected through the Dependency property, so the container must be set before either Register
 * runs. Each concrete type in the calling assembly is registered against TFrom under its own type
 * name, so several implementations can coexist and be resolved by name.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Infrastructure.Common
{
    public abstract class UnityModule : IModule
    {
        [Dependency]
        public IUnityContainer Container { get; set; }
        public abstract void Initialize();

        public void Register<TFrom>( bool useLifetimeManager = true )
        {
            var types = Assembly.GetCallingAssembly().GetTypes();

            foreach ( var t in types.Where(t => typeof(TFrom).IsAssignableFrom( t ) && !t.IsInterface && !t.IsAbstract ) )
            {
                // Skipping names that are already registered stops a repeated call from replacing
                // an earlier registration.
                if (! Container.IsRegistered( typeof(TFrom), t.Name ) )
                {
                    LifetimeManager lmanager = null;

                    // True gives one shared instance per container, and false builds a new
                    // instance on each resolve.
                    if ( useLifetimeManager )
                        lmanager = new ContainerControlledLifetimeManager();
                    else
                        lmanager = new TransientLifetimeManager();

                    Container.RegisterType( typeof( TFrom ), t, t.Name, lmanager );
                }

            }
        }
        public void Register<TFrom, TTo>( bool useLifetimeManager = true )
        {
            var types = Assembly.GetCallingAssembly().GetTypes();

            // Types must implement both TFrom and TTo but are registered only against TFrom, and
            // with no IsRegistered check, a registration with the same name is replaced.
            foreach (var t in types.Where( t => typeof( TTo ).IsAssignableFrom( t ) && typeof( TFrom ).IsAssignableFrom( t ) && !t.IsInterface && !t.IsAbstract ) )
            {
                LifetimeManager lmanager = null;

                if ( useLifetimeManager )
                    lmanager = new ContainerControlledLifetimeManager();
                else
                    lmanager = new TransientLifetimeManager();

                Container.RegisterType( typeof( TFrom ), t, t.Name, lmanager );
            }
        }
    }
}
