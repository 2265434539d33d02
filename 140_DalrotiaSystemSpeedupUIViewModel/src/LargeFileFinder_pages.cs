/*
 * Page view models for the large-file wizard: folder selection that preselects drive C, file-type
 * selection, the cleaning progress page and the done page. Pages move between each other by
 * resolving LargeFileFinderMainViewModel from the container by name, then calling SetActivePage
 * with a page name or ExitToDashboard to leave. The clean page subscribes to service progress when
 * shown and unsubscribes when hidden. Its handlers route UI changes through a dispatcher resolved
 * in OnShowView, so OnShowView must run before any progress or cancel event arrives.
 */
using System;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common.Configuration;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.DuplicateFinder;
using Microsoft.Practices.Unity;
using System.ComponentModel;
using System.Windows.Media;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class LargeFileFinderFolderSelectionViewModel : FolderSelectionViewModel<ILargeFileFinderServiceClient, LargeFileFinderMainViewModel>
    {
        /// <summary>
        /// Tells the shared folder-selection base to preselect drive C.
        /// </summary>
        protected override bool PreselectDrive_C { get { return true; } }

        public override string Title { get; set; } = Localization.FindLargeFiles;
        public override string SubTitle { get; set; } = Localization.LargeFileFinderDescr;
        public override Canvas Icon { get; set; } = (Canvas)System.Windows.Application.Current.FindResource("imgFolders");

    }

    public class LargeFileFinderFileTypeSelectionViewModel : FileTypeSelectionViewModel
    {
        public override string Title { get; set; } = Localization.FindLargeFiles;
        public override string SubTitle { get; set; } = Localization.LargeFileFinderDescr;

        [Dependency]
        public Core.Services.Interface.IMixpanelServiceClient MixpanelService { get; set; }

        public override ICommand BackCommand
        {
            get
            {
                // Returns to folder selection; if the resolved object is not a
                // LargeFileFinderMainViewModel, nothing happens.
                return GetCommand("BackCommand", (Action)(() =>
                {
                    var mainVM = Container.Resolve<object>("LargeFileFinderMainViewModel") as LargeFileFinderMainViewModel;
                    if (mainVM != null)
                    {
                        mainVM.SetActivePage("LargeFileFinderFolderSelection");
                    }
                }));
            }
        }

        public override ICommand NextCommand
        {
            get
            {
                // Moves to the scan page and then sends the click event, which is sent even when
                // the main view model can't be resolved. The second lambda enables the command
                // only when Items is non-null and at least one item is checked.
                return GetCommand("NextCommand", (Action)(() =>
                {
                    var mainVM = Container.Resolve<object>("LargeFileFinderMainViewModel") as LargeFileFinderMainViewModel;
                    if (mainVM != null)
                    {
                        mainVM.SetActivePage("LargeFileFinderScan");
                    }
                    MixpanelHelper.SendClickEvent(MixpanelService, "large file finder scan click");
                }), (Func<bool>)(() => Items != null && Items.Any(i => i.IsChecked)));
            }
        }
    }

    public class LargeFileFinderCleanViewModel : ProgressPageViewModel, IViewModelEvents
    {
        /// <summary>
        /// Set by Cancel and reset in OnShowView; it stops a later WAIT response from moving to the
        /// done page after the user cancelled.
        /// </summary>
        private bool _canceled = false;
        /// <summary>
        /// Resolved in OnShowView; the service event handlers run their UI changes through it.
        /// </summary>
        private Dispatcher _dispatcher;

        [Dependency]
        public ILargeFileFinderServiceClient LargeFileFinderService { get; set; }

        [Dependency]
        public Core.Services.Interface.IMixpanelServiceClient MixpanelService { get; set; }

        public override string Title { get; set; } = Localization.DuplicateFinderCleaningTitle;
        public override System.Windows.Media.ImageSource Image { get; set; } = (System.Windows.Media.ImageSource)System.Windows.Application.Current.FindResource("imgScanFolder");
        public override bool ProgressIsIndeterminate { get; set; }

        public override ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand", (Action)(() =>
                {
                    // The cancel flag is set and the cancel option turned off before anything
                    // else, so a progress event arriving during cancellation can't move to the
                    // done page.
                    this._canceled = true;
                    CancelPossible = false;
                    this.Update("CancelPossible");
                    MixpanelHelper.SendClickEvent(MixpanelService, "large file finder clean cancel");

                    // Subscribing before calling Cancel makes sure the cancelled event is not
                    // missed if it fires during the call; the handler removes itself afterwards.
                    this.LargeFileFinderService.OnLargeFileFinderCancelled += LargeFileFinderService_OnLargeFileFinderCancelled;
                    this.LargeFileFinderService.Cancel();

                    this.Title = Localization.DuplicateFinderCanceling;
                    this.Update("Title");

                    this.Text = "";
                    this.Update("Text");
                }));
            }
        }

        public override bool CancelPossible { get; set; } = true;

        /// <summary>
        /// Resets cancel state, title and progress on each show, then subscribes to progress.
        /// OnHideView removes that same handler, so repeated shows don't stack handlers.
        /// </summary>
        public bool OnShowView()
        {
            this._canceled = false;
            this.CancelPossible = true;
            this.Update("CancelPossible");
            this.Title = Localization.DuplicateFinderCleaningTitle;
            this.Update("Title");
            this._dispatcher = (Dispatcher)this.Container.Resolve<Dispatcher>();
            this.Progress = 0;
            this.LargeFileFinderService.OnLargeFileFinderProgress += this.LargeFileFinderService_OnLargeFileFinderProgress;
            return true;
        }

        public void OnHideView()
        {
            this.LargeFileFinderService.OnLargeFileFinderProgress -= LargeFileFinderService_OnLargeFileFinderProgress;
        }

        private void LargeFileFinderService_OnLargeFileFinderCancelled(Core.Services.Interface.DefaultResponse response)
        {
            // The handler detaches itself, so each Cancel press leads to exactly one navigation
            // back to the dashboard.
            this.LargeFileFinderService.OnLargeFileFinderCancelled -= LargeFileFinderService_OnLargeFileFinderCancelled;

            this._dispatcher.Invoke((System.Action)(() =>
            {
                var mainVM = Container.Resolve<object>("LargeFileFinderMainViewModel") as LargeFileFinderMainViewModel;
                if (mainVM != null)
                {
                    // Passing true makes the dashboard slide in from the Left, as a back step.
                    mainVM.ExitToDashboard(true);
                }
            }));
        }

        private void LargeFileFinderService_OnLargeFileFinderProgress(LargeFileFinderProgressResponse response)
        {
            // Progress only moves forward: at 40, a report of 35 is ignored and a report of 55 is
            // applied.
            if (response.Progress > this.Progress)
            {
                this._dispatcher.Invoke((System.Action)(() =>
                {
                    this.Progress = response.Progress;
                }));
            }

            // A WAIT response is treated as the end of cleaning and opens the done page, unless
            // the user cancelled, in which case the cancel handler navigates to the dashboard
            // instead.
            if (response.Response == Core.Services.Interface.EResponse.WAIT && !this._canceled)
            {
                this._dispatcher.Invoke((System.Action)(() =>
                {
                    var mainVM = Container.Resolve<object>("LargeFileFinderMainViewModel") as LargeFileFinderMainViewModel;
                    if (mainVM != null)
                    {
                        mainVM.SetActivePage("LargeFileFinderDone");
                    }
                }));
            }
        }
    }

    public class LargeFileFinderDoneViewModel : DonePageViewModel, IViewModelEvents
    {
        [Dependency]
        public Core.Services.Interface.ILargeFileFinderServiceClient LargeFileFinder { get; set; }

        public override string DoneTitle { get; set; } = Localization.LargeFileFinderDoneTitle;
        public override string DoneSubTitle { get; set; } = "";

        public override ICommand DoneCommand
        {
            get
            {
                return GetCommand("DoneCommand", (Action)(() =>
                {
                    var mainVM = Container.Resolve<object>("LargeFileFinderMainViewModel") as LargeFileFinderMainViewModel;
                    if (mainVM != null)
                    {
                        // Passing false makes the dashboard slide in from the Right.
                        mainVM.ExitToDashboard(false);
                    }
                }));
            }
        }

        public void OnHideView()
        {
        }

        public bool OnShowView()
        {
            // Reads the cleaning result each time the page is shown and formats the cleaned and
            // total available sizes through FileSizeConverter for the subtitle.
            var result = LargeFileFinder.QueryCleanResult();
            var fileSizeConverter = new FileSizeConverter();

            DoneSubTitle = string.Format(Localization.DuplicateFinderDoneSubtitle,
                fileSizeConverter.Convert(result.CleanedSize, typeof(string), null, null),
                fileSizeConverter.Convert(result.TotalAvailableSize, typeof(string), null, null));
            // DoneSubTitle is a plain auto-property, so the change must be announced by hand for
            // the view to show it.
            this.Update("DoneSubTitle");

            return true;
        }
    }
}
