/*
 * Hosts the defragmenter pages and decides which page is active whenever the view is initialized.
 * Select drives is the default. If the service reports that an analyze or an optimize is running,
 * the matching page is shown instead, and analyze is checked first. Every page switch through
 * SetActivePage also sets BlockMainMenu on the MainWindowViewModel taken from the container. The
 * select-drives page animates from the top and all other pages from the bottom, each with a fade.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels.ViewModels.Tools
{
    public class DefragmenterMainViewModel : ProxyViewModel
    {
        [Dependency]
        public IDefragmenterServiceClient DefragmenterService { get; set; }

        public DefragmenterMainViewModel()
        {
            Name = "Defragmenter";
            ForwardViewEvents = false;
        }

        #region Proxy View initialization

        protected override void InitializeView()
        {
            // The default is set only when no page is active yet. Later inits keep the last page
            // unless an operation is running.
            if (ActivePage == null)
            {
                Log.Verbose(LogModule.Defragmenter, string.Format("<{0}> Setting and switching to default first page", Name));
                SetActivePage("DefragmenterSelectDrives");
            }

            if (DefragmenterBaseViewModel.IsAnalyzeRunning(DefragmenterService))
            {
                Log.Verbose(LogModule.Defragmenter, string.Format("<{0}> Analyze running, switching to right page", Name));
                SetActivePage("DefragmenterAnalyze");
                // Returning here skips the ActivePage update at the end.
                return;
            }

            if (DefragmenterBaseViewModel.IsOptimizeRunning(DefragmenterService))
            {
                Log.Verbose(LogModule.Defragmenter, string.Format("<{0}> Optimize running, switching to right page", Name));
                SetActivePage("DefragmenterOptimize");
                return;
            }

            // This is reached only when neither operation is running, and it refreshes the page
            // that was kept or set by default.
            Update("ActivePage");
        }

        protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction,
                                                       out PanelAnimationInfo.Animation animation)
        {
            // The match uses the runtime type name of the view, not the page key.
            switch (newView.GetType().Name)
            {
                case "DefragmenterSelectDrives":
                    direction = PanelAnimationInfo.Direction.Top;
                    animation = PanelAnimationInfo.Animation.Fade;
                    break;

                default:
                    direction = PanelAnimationInfo.Direction.Bottom;
                    animation = PanelAnimationInfo.Animation.Fade;
                    break;
            }
        }

        #endregion

        #region Page Management

        /// <summary>
        /// Because 'new' hides the base method instead of overriding it, calls made through a
        /// base-typed reference skip the menu block.
        /// </summary>
        public new void SetActivePage(string viewKey)
        {
            base.SetActivePage(viewKey);
            var mainViewModel = (MainWindowViewModel)Container.Resolve<object>(typeof(MainWindowViewModel).Name);
            // Nothing in this class sets the flag back to false.
            mainViewModel.BlockMainMenu = true;
        }

        #endregion
    }
}
