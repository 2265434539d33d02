/*
 * Registers the view-model layer's shared objects with the Unity container when the module
 * initializes. The license cache, helper and data shredder model are registered as single
 * instances, alongside a ViewModel2 registration, a named done-page view model and one shared
 * Localization object.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class Module : UnityModule
    {
        public override void Initialize()
        {
            // ContainerControlledLifetimeManager makes every resolve of these types return the
            // same instance for the container's lifetime.
            Container.RegisterType<LicenseCache>(new ContainerControlledLifetimeManager());
            Container.RegisterType<Free2PaidHelper>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ViewModels.Tools.DataShredderModel>(new ContainerControlledLifetimeManager());

            Register<object, ViewModel2>(true);
            // The defragmenter's done page (view DefragmenterDone) is this version's DefragmenterFinishedViewModel.
            Container.RegisterType<object, ViewModels.Tools.DefragmenterFinishedViewModel>("DefragmenterDoneViewModel", new ContainerControlledLifetimeManager());
            // Every view model's Texts property resolves Localization, so all of them receive this
            // one registered object.
            Container.RegisterInstance(new Localization());
        }
    }
}
