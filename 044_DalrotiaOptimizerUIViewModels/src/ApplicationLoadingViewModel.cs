/*
 * Drives the loading view's localized texts and its `Progressing` flag. Showing the view sets the
 * flag and hiding it clears the flag, each time raising a change notification.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
    using Dalrotia.Optimizer.Infrastructure.Presentation;
    using Dalrotia.Optimizer.UI.Resources.Text;

    using Microsoft.Practices.Unity;

    /// <summary>
    /// Class that represents current's view model context.
    /// </summary>
    public class ApplicationLoadingViewModel : ViewModel2, IViewModelEvents
    {
        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        public bool Progressing { get; set; }

        /// <summary>
        /// Setting the property alone raises no notification, so `Update` is called after each
        /// change.
        /// </summary>
        public bool OnShowView()
        {
            Progressing = true;
            Update("Progressing");

            return true; ;
        }

        public void OnHideView()
        {
            Progressing = false;
            Update("Progressing");
        }
    }
}
