/*
 * Drives the progress page shown while empty files are being cleaned. OnShowView resets the cancel
 * state, captures the UI dispatcher and subscribes to service progress, and OnHideView
 * unsubscribes. Service callbacks go through that dispatcher before they touch bindable state. A
 * finished clean moves the main wizard to its done page, while the cancel command waits for the
 * service's cancelled event and then exits to the dashboard.
 */
using System;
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
    public class EmptyFileFinderCleanViewModel : ProgressPageViewModel, IViewModelEvents
    {
        /// <summary>
        /// Set by the cancel command, so that a Done progress report arriving afterwards doesn't
        /// navigate to the done page.
        /// </summary>
        private bool _canceled;
        private System.Windows.Threading.Dispatcher _dispatcher;

        [Dependency]
        public IEmptyFileFinderServiceClient EmptyFileFinderService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        public override string Title { get; set; } = Localization.DuplicateFinderCleaningTitle;
        public override ImageSource Image { get; set; } = (ImageSource) Application.Current.FindResource("imgScanFolder");

        public override bool ProgressIsIndeterminate { get; set; }

        public override ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand", () =>
                {
                    _canceled = true;
                    CancelPossible = false;
                    Update("CancelPossible");
                    MixpanelHelper.SendClickEvent(MixpanelService, "empty file finder clean cancel");
                    // Subscribed before Cancel is called, so a cancellation reply can't arrive
                    // before the handler is attached.
                    EmptyFileFinderService.OnEmptyFileFinderCancelled += EmptyFileFinderService_OnEmptyFileFinderCancelled;
                    EmptyFileFinderService.Cancel();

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
            _canceled = false;
            CancelPossible = true;
            Update("CancelPossible");
            Title = Localization.DuplicateFinderCleaningTitle;
            Update("Title");
            // Resolved on each show, because the progress and cancel callbacks use it to run their
            // updates on the UI thread.
            _dispatcher = Container.Resolve<System.Windows.Threading.Dispatcher>();

            Progress = 0;

            EmptyFileFinderService.OnEmptyFileFinderProgress += EmptyFileFinderService_OnEmptyFileFinderProgress;

            return true;
        }

        public void OnHideView()
        {
            EmptyFileFinderService.OnEmptyFileFinderProgress -= EmptyFileFinderService_OnEmptyFileFinderProgress;
        }

        private void EmptyFileFinderService_OnEmptyFileFinderCancelled(DefaultResponse response)
        {
            // Detaches itself, so handlers don't pile up when the page is cancelled again later.
            EmptyFileFinderService.OnEmptyFileFinderCancelled -= EmptyFileFinderService_OnEmptyFileFinderCancelled;

            _dispatcher.Invoke(new Action(() =>
            {
                var mainViewModel = Container.Resolve<object>("EmptyFileFinderMainViewModel") as EmptyFileFinderMainViewModel;
                mainViewModel?.ExitToDashboard(true);
            }));
        }

        private void EmptyFileFinderService_OnEmptyFileFinderProgress(EmptyFileFinderProgressResponse response)
        {
            // Progress only moves forward: with the bar at 60, a report of 55 is ignored and a
            // report of 70 is applied.
            if (response.Progress > Progress)
            {
                _dispatcher.Invoke(new Action(() =>
                {
                    Progress = response.Progress;
                }));
            }
            // Checked even when the progress value didn't rise, so a final Done report still
            // navigates.
            if (response.Response == EResponse.Done && !_canceled)
            {
                _dispatcher.Invoke(new Action(() =>
                {
                    var mainViewModel = Container.Resolve<object>("EmptyFileFinderMainViewModel") as EmptyFileFinderMainViewModel;
                    mainViewModel?.SetActivePage("EmptyFileFinderDone");
                }));
            }
        }
    }
}
