// Loads the UI's modules in dependency order, the way the Optimizer's 038 ModuleLoader.2.cs does
// (132 UI.Common has no module; 127's Module registers the client proxies).
using System;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Application
{
    internal class ModuleLoader
    {
        // the order is important (based on dependencies)
        private readonly Type[] _modules = { typeof(ViewModels.Module), typeof(Views.Module), typeof(Core.Client.Services.Module) };

        internal void LoadModules(UnityContainer container)
        {
            foreach (Type m in _modules)
                container.RegisterType(typeof(IModule), m, m.FullName, new ContainerControlledLifetimeManager());
            foreach (Type m in _modules)
            {
                Log.Info(LogModule.UI, "LoadModules init: " + m.FullName);
                container.Resolve<IModule>(m.FullName).Initialize();
            }
        }
    }
}
