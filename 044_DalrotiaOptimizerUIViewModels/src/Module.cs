// The UI.ViewModels module the application loads (ModuleLoader), declared nowhere in the first commit.
// The views and view models find each other by name ("<View>ViewModel", resolved as object), so every view
// model class is registered under its name, one instance per container.
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Infrastructure.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class Module : UnityModule
    {
        public override void Initialize()
        {
            Log.Info(LogModule.UIInfrastructure, "UI.ViewModels Initialize");
            foreach (var t in Types().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && t.Name.EndsWith("ViewModel")))
            {
                if (!Container.IsRegistered<object>(t.Name))
                    Container.RegisterType(typeof(object), t, t.Name, new ContainerControlledLifetimeManager());
            }
            // The settings window takes the exclusion lists as "Exclusions" ([Dependency] of SettingsViewModel): the
            // view model that loads and saves them through the exclusion-list service.
            Container.RegisterType(typeof(object), typeof(SettingsExclusionsPageViewModel), "Exclusions", new ContainerControlledLifetimeManager());
        }

        /// <summary>The assembly's types; those whose WPF field types cannot load (Mono has no WPF) are left out.</summary>
        private static System.Collections.Generic.IEnumerable<System.Type> Types()
        {
            try { return typeof(Module).Assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
