/*
 * Registers this assembly's view-model types with the Unity container when the module initializes,
 * including the exclusions page under a fixed name and one shared Localization object.
 */
using Dalrotia.GameBooster.Infrastructure.Common;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    public class Module : UnityModule
    {
     
        public override void Initialize()
        {
            // The provider's constructor gets its IIndexedDataProvider from the registration named
            // "provider", not from the default one.
            Container.RegisterType<IIndexedPropertyChangeProvider, IndexedPropertyChangeProvider>(
                new InjectionConstructor(new ResolvedParameter(typeof(IIndexedDataProvider), "provider")));
            Register<object, ViewModel>(true);
            // The settings window takes the exclusion list as "Exclusions" ([Dependency] of SettingsViewModel).
            Container.RegisterType(typeof(object), typeof(ViewModels.Settings.Pages.SettingsExclusionsPageViewModel), "Exclusions", new ContainerControlledLifetimeManager());

            // RegisterInstance keeps this one object for the container's lifetime, so every Texts
            // property that resolves Localization gets the same instance.
            Container.RegisterInstance(new Localization());

        }
    }
}
