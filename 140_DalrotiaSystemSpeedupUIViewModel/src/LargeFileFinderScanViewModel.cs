/*
 * Runs the large file finder scan page. OnShowView resets state, subscribes to progress and starts
 * the scan with the checked folders and file types, which it reads from the folder and type
 * selection page view models resolved by name from the container. Progress callbacks update the
 * bar and subtitle on the UI thread, and a Done report moves the main wizard to results.
 * Cancelling waits for the service's cancelled event and then returns the wizard to folder
 * selection instead of the dashboard.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class LargeFileFinderScanViewModel : ProgressPageViewModel, IViewModelEvents
    {
        /// <summary>
        /// Once set, later progress reports are ignored entirely, so neither the bar nor navigation
        /// changes while the cancel is pending.
        /// </summary>
        private bool _cancelled = false;
        private System.Windows.Threading.Dispatcher _dispatcher;

        [Dependency]
        public ILargeFileFinderServiceClient LargeFileFinderService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        public override string Title { get; set; } = Localization.DuplicateFinderScanTitle;
        public override ImageSource Image { get; set; } = (ImageSource)Application.Current.FindResource("imgScanFolder");

        public override bool ProgressIsIndeterminate { get; set; }

        public override ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand", () =>
                {
                    _cancelled = true;
                    CancelPossible = false;
                    Update("CancelPossible");
                    MixpanelHelper.SendClickEvent(MixpanelService, "large file finder scan cancel");
                    // Attached before Cancel is called so the reply can't be missed; the handler
                    // detaches itself when it runs.
                    LargeFileFinderService.OnLargeFileFinderCancelled += LargeFileFinderService_OnLargeFileFinderCancelled;
                    LargeFileFinderService.Cancel();

                    Title = Localization.DuplicateFinderCanceling;
                    Update("Title");

                    Text = "";
                    Update("Text");
                });
            }
        }

        public override bool CancelPossible { get; set; } = true;

        public bool OnShowView()
        {
            _cancelled = false;
            
            CancelPossible = true;
            Update("CancelPossible");

            _dispatcher = Container.Resolve<System.Windows.Threading.Dispatcher>();

            Progress = 0;
            Title = Localization.LargeFileFinderScanTitle;
            Update("Title");

            // Seeds the subtitle with the integer 0, which formats as "0" instead of the "0.00"
            // that later updates show.
            Text = string.Format(Localization.DuplicateFinderScanSubtitle, 0);
            Update("Text");

            if (!_cancelled)
            {
                LargeFileFinderService.OnLargeFileFinderProgress += LargeFileFinderService_OnLargeFileFinderProgress;

                // SessionId is the Windows session of this UI process, SearchPaths are the UNC
                // paths of the checked folders and FileTypes are the checked types, so both
                // selection pages must already hold their items.
                LargeFileFinderService.StartScan(new LargeFileFinderStartScanArgs
                {
                    SessionId = Process.GetCurrentProcess().SessionId,
                    SearchPaths = (Container.Resolve<object>("LargeFileFinderFolderSelectionViewModel") as LargeFileFinderFolderSelectionViewModel).Items.Where(i => i.IsChecked).Select(i => i.UncPath).ToList(),
                    FileTypes = (Container.Resolve<object>("LargeFileFinderFileTypeSelectionViewModel") as LargeFileFinderFileTypeSelectionViewModel).Items.Where(i => i.IsChecked).Select(i => i.Type).ToList()
                });
            }

            return true;
        }

        public void OnHideView()
        {
            LargeFileFinderService.OnLargeFileFinderProgress -= LargeFileFinderService_OnLargeFileFinderProgress;
        }

        private void LargeFileFinderService_OnLargeFileFinderCancelled(DefaultResponse response)
        {
            LargeFileFinderService.OnLargeFileFinderCancelled -= LargeFileFinderService_OnLargeFileFinderCancelled;

            _dispatcher.Invoke(new Action(() =>
            {
                (Container.Resolve<object>("LargeFileFinderMainViewModel") as LargeFileFinderMainViewModel)?.SetActivePage("LargeFileFinderFolderSelection");
            }));
        }

        private void LargeFileFinderService_OnLargeFileFinderProgress(LargeFileFinderProgressResponse response)
        {
            if (_cancelled)
            {
                return;
            }

            // Only increases are applied, and the subtitle is refreshed in the same dispatcher
            // call; for example, 42.5 shows as "42.50" through the N2 format.
            if (response.Progress > Progress)
            {
                _dispatcher.Invoke(new Action(() =>
                {
                    Progress = response.Progress;

                    Text = string.Format(Localization.DuplicateFinderScanSubtitle, Progress.ToString("N2"));
                    Update("Text");
                }));
            }

            // Checked separately from the progress test, so a Done report with unchanged progress
            // still leads to the results page.
            if (response.Response == EResponse.Done && !_cancelled)
            {
                _dispatcher.Invoke(new Action(() =>
                {
                    (Container.Resolve<object>("LargeFileFinderMainViewModel") as LargeFileFinderMainViewModel)?.SetActivePage("LargeFileFinderResults");
                }));
            }
        }
    }
}
