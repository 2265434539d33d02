/*
 * Tracks whether the loading view is visible: showing it sets Progressing true and hiding sets it
 * false, with each change announced through Update.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class ApplicationLoadingViewModel : ViewModel2, IViewModelEvents
    {
        public object Texts
        {
            get
            {
                // Resolved from the container on every read, not stored.
                return Container.Resolve<Localization>();
            }
        }

        public bool Progressing { get; set; }

        public bool OnShowView()
        {
            Progressing = true;
            Update("Progressing");
            return true;
        }

        public void OnHideView()
        {
            Progressing = false;
            Update("Progressing");
        }
    }
}
