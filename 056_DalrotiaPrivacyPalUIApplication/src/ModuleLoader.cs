// The module loader App calls (missing from the first commit), after the Optimizer app's (038 ModuleLoader.2.cs).
using System;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Application
{
    internal class ModuleLoader
    {
        // The order follows the dependencies: the host clients, the view models, then the views (which create the main window).
        private readonly Type[] _modules =
        {
            typeof(Core.Client.Module),
            typeof(ViewModels.Module),
            typeof(Views.Module)
        };

        internal void LoadModules(UnityContainer container)
        {
            Log.Info(LogModule.UI, "LoadModules");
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
