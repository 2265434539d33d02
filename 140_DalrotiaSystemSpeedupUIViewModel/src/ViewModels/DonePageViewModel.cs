/*
 * Abstract base for completion pages: it offers the localized texts and leaves the title, subtitle
 * and done command to each derived page.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels
{
    public abstract class DonePageViewModel : ViewModel2
    {
        public object Texts => this.Container.Resolve<Localization>();

        public abstract string DoneTitle { get; set; }
        public abstract string DoneSubTitle { get; set; }

        public abstract ICommand DoneCommand { get; }
    }
}
