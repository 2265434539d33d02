/*
 * Adds a Texts property that hands views the container's Localization instance for binding
 * localized strings.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using Dalrotia.PrivacyPal.Infrastructure.Presentation;
    using Dalrotia.PrivacyPal.UI.Resources.Text;

    using Microsoft.Practices.Unity;

    public class ViewModel2 : ViewModel
    {
        public object Texts => this.Container.Resolve<Localization>();
    }
}
