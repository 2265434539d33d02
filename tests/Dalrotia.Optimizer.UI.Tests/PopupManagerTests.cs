using Dalrotia.Optimizer.UI.ViewModels;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.Optimizer.UI.Tests
{
    public class PopupManagerTests
    {
        // Popup program (041): each popup manager registers its view model as object under the view model's name with a
        // container lifetime, fills the one it resolves by its own type under that name, and the window (PopupDialog's
        // Container setter) shows the one resolved as object under that name: the same instance. The Issues manager, its
        // window and its view model all need WPF (PresentationFramework), which Mono lacks, so the steps are made here as
        // the manager makes them, with the license-expired popup's view model (it builds under Mono) in their place.
        [Fact]
        public void PopupWindowShowsTheViewModelItsManagerFilled()
        {
            var container = new UnityContainer();
            var name = typeof(LicenseExpiredWindowViewModel).Name;
            container.RegisterType<object, LicenseExpiredWindowViewModel>(name, new ContainerControlledLifetimeManager());
            var filled = container.Resolve<LicenseExpiredWindowViewModel>(name);
            var dataContext = container.Resolve<object>(name);
            Assert.Same(filled, dataContext);
        }
    }
}
