using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Client.Services;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels;
using Dalrotia.Optimizer.UI.Views;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Application
{
    internal class ModuleLoader
    {
        #region fields
        public Action<IModule> OnModuleInitialized { get; set; }
        #endregion

        #region public methods
        /// <summary>
        /// The library is missing an entry assembly. If the user calls a public class
        /// that was not instantiated from the main app all modules will not be loaded.
        /// </summary>
        internal void LoadModules(UnityContainer container)
        {
            Log.Info(LogModule.UIInfrastructure, "LoadModules");

            foreach (Type m in _modules)
            {
                // Each module is registered under its full type name, so all four share the
                // IModule service type without overwriting each other, and the
                // container-controlled lifetime hands back one instance per name.
                container.RegisterType(
                    typeof (IModule),
                    m,
                    m.FullName,
                    new ContainerControlledLifetimeManager());
            }

            // Registration finishes before any resolve, so a module can resolve another module by
            // name during its own Initialize; resolving and initializing follow _modules order.
            foreach (Type m in _modules)
            {
                Log.Info(LogModule.UIInfrastructure, "LoadModules init: " + m.FullName);
                IModule mi = container.Resolve<IModule>(m.FullName);
                mi.Initialize();

                // The callback is optional and runs after each Initialize returns; an exception
                // from Initialize stops the loop before it.
                if (OnModuleInitialized != null)
                    OnModuleInitialized(mi);
            }
        }
        #endregion

        #region private fields
        // the order is important (based on dependencies)
        private readonly Type[] _modules = {
                                               typeof (Common.Module),
                                               typeof (ViewModels.Module),
                                               typeof (Views.Module),
                                               typeof (Core.Client.Services.Module)
                                           };
        #endregion
    }
}
