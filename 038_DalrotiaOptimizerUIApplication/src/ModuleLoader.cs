/*
 * Initializes the view-model module and then the view module, resolving both as IModule from the
 * Unity container under their type's full name. LoadModules stores the container for the two
 * steps, so both modules must already be registered in it.
 */
#region Using Declarations

using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Modularity;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.UI.ViewModels.CommonViewModels;
using Dalrotia.Optimizer.UI.Common;
#endregion

namespace Dalrotia.Optimizer.UI.Application
{
    /// <summary>
    /// Utility class for loading product modules
    /// </summary>
    public class ModuleLoader
    {
        /// <summary>
        /// Set only by LoadModules, so it is null until that call.
        /// </summary>
        private UnityContainer _container;

        /// <summary>
        /// Initialize modules
        /// </summary>
        private void InitializeModules()
        {
            // The order is fixed: view models first, then views.
            InitModuleViewModels();
            InitModuleViews();
        }

        private void InitModuleViewModels()
        {
            Log.Info(LogModule.ProductUI, "ModuleLoader.InitModuleViewModels started");

            // If no IModule is registered under this name, Unity's Resolve throws and loading
            // stops here.
            IModule module = _container.Resolve<IModule>(typeof(Dalrotia.Optimizer.UI.ViewModels.Module).FullName);
            module.Initialize();

            Log.Info(LogModule.ProductUI, "ModuleLoader.InitModuleViewModels finished");
        }

        private void InitModuleViews()
        {
            Log.Info(LogModule.ProductUI, "ModuleLoader.InitModuleViews started");

            IModule module = _container.Resolve<IModule>(typeof(Dalrotia.Optimizer.UI.Views.Module).FullName);
            module.Initialize();

            Log.Info(LogModule.ProductUI, "ModuleLoader.InitModuleViews finished");
        }

        /// <summary>
        /// Loads the modules.
        /// </summary>
        public void LoadModules(UnityContainer container)
        {
            // Keep the reference to Unity container.
            _container = container;

            // Init modules
            InitializeModules();

            Log.Info(LogModule.ProductUI, "ModuleLoader.LoadModules finished");
        }
    }
}
