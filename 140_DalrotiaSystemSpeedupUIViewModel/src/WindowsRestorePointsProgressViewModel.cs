/*
 * Backs the page shown while a system restore runs. Showing the page subscribes to the restore
 * service's finish event, and hiding it unsubscribes. A successful result does nothing here. A
 * failure shows an error box on a background task and then returns the main window to the restore
 * points list.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System;
using System.Windows.Threading;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class WindowsRestorePointsProgressViewModel : ViewModel2, IViewModelEvents
    {
        #region Dependecny

        [Dependency]
        public ISystemRestoreServiceClient SystemRestoreService { get; set; }

        [Dependency]
        public IMessageBox MessageBox { get; set; }

        #endregion

        #region Properties

        public object Texts => Container.Resolve<Localization>();

        #endregion

        #region IViewModelEvents

        public bool OnShowView()
        {
            SystemRestoreService.OnRestoreFinished += OnRestoreFinished;
            return true;
        }

        /// <summary>
        /// Only non-success responses are acted on.
        /// </summary>
        private void OnRestoreFinished(DefaultResponse response)
        {  
            // Error for restore should be shown
            if (response.Response != EResponse.Success)
            {
                // The message box is shown off the calling thread. Navigation back to the list is
                // queued on the UI dispatcher after Show returns, with notifyParent false.
                TaskFactory.Start("ShowErrorMessage", () =>
                        {
                            MessageBox.Show(Localization.SystemRestoreToolError, MessageBoxButton.OK,
                                MessageBoxImage.Error);
                            Container.Resolve<Dispatcher>().BeginInvoke(new Action(() =>
                            {
                                var mainWindowViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");

                                mainWindowViewModel?.SetContentView(
                                    "WindowsRestorePoints",
                                    animation: PanelAnimationInfo.Animation.Slide,
                                    direction: PanelAnimationInfo.Direction.Down_to_Up,
                                    notifyParent: false);
                            }));
                        }
                );
            }
        }

        /// <summary>
        /// OnShowView subscribes again on every show, so this removal keeps handlers from piling up
        /// or firing after the page is hidden.
        /// </summary>
        public void OnHideView()
        {
            SystemRestoreService.OnRestoreFinished -= OnRestoreFinished;
        }

        #endregion

    }
}
