/*
 * Minimal view model for the storage drives list page; it exposes the localized texts through the
 * container and leaves container setup to its base class.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.Statistics;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels.Repositories;
using Microsoft.Practices.Unity;



namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Storage.Pages
{
    sealed class DrivesListViewModel : ViewModel2
    {
        enum _collections
        {
            DriveInfos
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
        }

        /// <summary>
        /// Resolved from the container on each read.
        /// </summary>
        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

    }
}
