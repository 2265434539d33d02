/*
 * Drives the upgrade-now panel. Once the container is set, it listens for
 * UpgradeNowContentMessage; a message with Show true resets the upgrade-clicked flag, stores the
 * origin as Content and picks the title and subtitle for that origin. CloseCommand returns the
 * main window to PreviousView, re-enables the main menu and broadcasts a message with Show false,
 * which this handler ignores. UpgradeToProCommand opens the buy page and sets UpgradeButtonClicked
 * so the view can reflect it. Items supplies the fixed feature comparison list.
 */
using Dalrotia.GameBooster.Infractructure.Presentation;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Dalrotia.GameBooster.UI.Resources.Text;
using Dalrotia.GameBooster.UI.Styles;
using Microsoft.Practices.Unity;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;

namespace Dalrotia.GameBooster.UI.ViewModels.UpgradeNow
{
    public class UpgradeNowMainViewModel : ViewModel
    {
        /// <summary>
        /// The view key that CloseCommand passes to SetContentView as the view to return to.
        /// </summary>
        public string PreviousView { get; set; }

        public object Texts { get { return Container.Resolve<Localization>(); } }

        public string Title { get; set; }

        public string SubTitle { get; set; }

        public object Content { get; set; }

        /// <summary>
        /// Set by UpgradeToProCommand and cleared on each new Show message.
        /// </summary>
        public bool UpgradeButtonClicked { get; set; }

        /// <summary>
        /// A new collection is built on every read, with twelve entries: the first three have
        /// ProFeature false and the remaining nine have it true.
        /// </summary>
        public ObservableCollection<FeatureInfo> Items
        {
            get
            {
                var items = new ObservableCollection<FeatureInfo>
                {
                    new FeatureInfo
                    {
                        Title = Localization.FeatureDeviceOptimizer,
                        ProFeature = false
                    },
                    new FeatureInfo
                    {
                        Title = Localization.FeatureOnWatch,
                        ProFeature = false
                    },
                    new FeatureInfo
                    {
                        Title = Localization.FeatureBootOptimizer,
                        ProFeature = false
                    },
                    new FeatureInfo
                    {
                        Title = Localization.FeatureDeviceOptimizerPro,
                        ProFeature = true
                    }, 
                    new FeatureInfo
                    {
                        Title = Localization.FeatureOnWatchPro,
                        ProFeature = true
                    },
                    new FeatureInfo
                    {
                        Title = Localization.FeatureBootOptimizerPro,
                        ProFeature = true
                    },
                    new FeatureInfo
                    {
                        Title = Localization.FeatureStartupGuard,
                        ProFeature = true
                    },
                    new FeatureInfo
                    {
                        Title = Localization.FeatureEnergySaver,
                        ProFeature = true
                    },
                    new FeatureInfo
                    {
                        Title = Localization.FeaturePowerBoost,
                        ProFeature = true
                    },
                    new FeatureInfo
                    {
                        Title = Localization.FeatureDefragmenter,
                        ProFeature = true
                    },
                    new FeatureInfo
                    {
                        Title = Localization.FeatureGameBooster,
                        ProFeature = true
                    },
                    new FeatureInfo
                    {
                        Title = Localization.FeaturePerformanceAndTools,
                        ProFeature = true
                    }
                };

                return items;
            }
        }

        private bool GetCleanerStatistics(out int percent, out long size)
        {
            size = 0;
            percent = 0;
            return false;
        }

        private string FormatSize(long size)
        {
            // The converter is called with no target type or parameter and with the invariant
            // culture, and its result is cast to string.
            return (string)new FileSizeConverter().Convert(size, null, null, CultureInfo.InvariantCulture);
        }

        private void HandleUpgradeNowContentMessage(UpgradeNowContentMessage msg)
        {
            // Messages with Show false, including the one CloseCommand sends, leave the panel
            // state unchanged.
            if (msg.Show == true)
            {
                // The flag is cleared so that a click from an earlier display of the panel does
                // not carry over.
                UpgradeButtonClicked = false;
                Update("UpgradeButtonClicked");

                // Content holds the raw origin value from the message.
                Content = msg.Content;
                Update("Content");

                switch (msg.Content)
                {
                    case ShowUpgradeNowMessageOrigin.EnergySaver:
                        Title = Localization.ProEnergySaverTitle;
                        SubTitle = Localization.ProEnergySaverSubtitle;
                        break;
                    // The GameBoost origin shows the power boost texts.
                    case ShowUpgradeNowMessageOrigin.GameBoost:
                        Title = Localization.ProPowerBoostTitle;
                        SubTitle = Localization.ProPowerBoostSubtitle;
                        break;
                    // Both boot origins share the boot optimizer texts.
                    case ShowUpgradeNowMessageOrigin.BootBooster:
                    case ShowUpgradeNowMessageOrigin.BootGuard:
                        Title = Localization.ProBootOptimizerTitle;
                        SubTitle = Localization.ProBootOptimizerSubtitle;
                        break;
                    case ShowUpgradeNowMessageOrigin.IdleOptimization:
                        Title = Localization.ProOnWatchTitle;
                        SubTitle = Localization.ProOnWatchSubtitle;
                        break;
                    case ShowUpgradeNowMessageOrigin.AdvancedTools:
                        Title = Localization.ProToolsTitle;
                        SubTitle = Localization.ProToolsSubtitle;
                        break;
                    case ShowUpgradeNowMessageOrigin.DeviceOptimizer:
                        {
                            int percent;
                            long size;

                            // When statistics are reported, the title gets the formatted size and
                            // the subtitle gets the percent; otherwise the general texts without
                            // values are used.
                            if (GetCleanerStatistics(out percent, out size))
                            {
                                Title = string.Format(Localization.ProDeviceOptimizerTitle, FormatSize(size));
                                SubTitle = string.Format(Localization.ProDeviceOptimizerSubtitle, percent);
                            }
                            else
                            {
                                Title = Localization.ProDeviceOptimizerTitleGeneral;
                                SubTitle = Localization.ProDeviceOptimizerSubtitleGeneral;
                            }
                        }
                        break;
                    case ShowUpgradeNowMessageOrigin.StartupGuard:
                        Title = Localization.ProStartupGuardTitle;
                        SubTitle = Localization.ProStartupGuardSubtitle;
                        break;
                    // Unknown and any origin not listed above get the general pro texts.
                    default:
                        Title = Localization.ProGeneralTitle;
                        SubTitle = Localization.ProGeneralSubtitle;
                        break;
                }

                // Title and SubTitle are plain auto-properties, so Update is called for them here,
                // after both are set.
                Update("Title");
                Update("SubTitle");
            }
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            Messenger.Default.Register<UpgradeNowContentMessage>(this, HandleUpgradeNowContentMessage);
        }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", () =>
                {
                    // Without a registered main window view model the command does nothing: the
                    // panel stays open and no message is sent.
                    if (Container.IsRegistered<object>("MainWindowViewModel"))
                    {
                        MainWindowViewModel mainVm =
                            (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");

                        // Switches the main content back to PreviousView with a downward slide.
                        mainVm.SetContentView(PreviousView,
                            Infractructure.Presentation.ViewModel.PanelAnimationInfo.Animation.Slide,
                            Infractructure.Presentation.ViewModel.PanelAnimationInfo.Direction.Down,
                            0.5, 0d, 0.5);
                        mainVm.BlockMainMenu = false;
                        // Tells other listeners the panel is closed, using Unknown because no
                        // origin applies.
                        Messenger.Default.Send(new UpgradeNowContentMessage() { Show = false, Content = ShowUpgradeNowMessageOrigin.Unknown });
                    }
                });
            }
        }

        public ICommand UpgradeToProCommand
        {
            get
            {
                return GetCommand("UpgradeToProCommand", () =>
                {
                    // The buy page is opened first, and then the flag is set and announced.
                    ProductUrl.OpenBuyUrl(Container);

                    UpgradeButtonClicked = true;
                    Update("UpgradeButtonClicked");
                });
            }
        }
    }
}
