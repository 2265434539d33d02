/*
 * Builds the tray's Unity container: each type in Modules is registered as a singleton IModule
 * under its full name, then resolved and initialized, and ServiceCommunicator is registered as a
 * singleton last.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Client.Services;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    public static class UnityHelper
    {
        public static readonly Type[] Modules = { typeof(TrayModule) };

        private static void LoadModules(UnityContainer container)
        {
            // Register modules.
            foreach (var type in Modules)
            {
                container.RegisterType(typeof(IModule), type, type.FullName, new ContainerControlledLifetimeManager());
            }

            // Resolve each module instance to have registered eventual events.
            foreach (var type in Modules)
            {
                // A separate loop, so every module is registered before any Initialize runs.
                IModule module = container.Resolve<IModule>(type.FullName);
                module.Initialize();
            }

            container.RegisterType<ServiceCommunicator>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Each call returns a new container with its own singletons.
        /// </summary>
        public static IUnityContainer Initialize()
        {
            var container = new UnityContainer();
            LoadModules(container);
            return container;
        }
    }
}
