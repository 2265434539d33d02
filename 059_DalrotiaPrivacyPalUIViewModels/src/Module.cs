/*
 * Registers the view model layer with the Unity container when the module initializes. It
 * registers one shared LicenseCache, all ViewModel2 and ViewModel types through Register, and one
 * Localization instance.
 */
using Dalrotia.PrivacyPal.Infrastructure.Common;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class Module : UnityModule
    {
        public override void Initialize()
        {
            Container.RegisterType<LicenseCache>(new ContainerControlledLifetimeManager());

            Register<object, ViewModel2>(true);
            Register<object, ViewModel>(true);

            Container.RegisterInstance(new Localization());
        }
    }
}
