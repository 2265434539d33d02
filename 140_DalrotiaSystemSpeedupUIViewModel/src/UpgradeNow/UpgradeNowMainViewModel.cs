/*
 * View model for the upgrade page. In OnContainerSet it subscribes to two messages: a content
 * message that chooses the page's title and subtitle and sends an analytics click event, and a
 * settings refresh that closes the page once a paid license is valid. Whoever shows the page fills
 * the Previous* properties; Close hands them to the main window view model to restore that view,
 * resets them, and broadcasts a hide message. The feature lists are built anew on every read, and
 * NumbersV2 gives a counter that grows with time.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Dalrotia.SystemSpeedup.UI.ViewModels.CustomControls;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Services.Interface.CustomVariants;
using Dalrotia.SystemSpeedup.UI.Common.SystemOptimizers;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.UpgradeNow
{
    public class UpgradeNowMainViewModel : ViewModel2
    {
        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public IStatisticsServiceClient StatisticsService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        [Dependency]
        public LicenseCache LicenseCache { get; set; }

        public object Texts => this.Container.Resolve<Localization>();

        public string Title { get; set; }
        public string SubTitle { get; set; }

         /// <summary>
         /// The number grows linearly in time: start value plus rate times elapsed ticks, where the
         /// rate spreads the 103,000 difference over the span between the two fixed dates, about
         /// 318 per day. At the start date it gives 400000, halfway through the span 451500, and
         /// after the end date it keeps growing at the same rate.
         /// </summary>
         public char[] NumbersV2 {
            get {
                DateTime startDate = new DateTime(2017, 1, 1);
                double startNumber = 400000;

                DateTime endDate = new DateTime(2017, 11, 21);
                double endNumber = 503000;
                
                double Alpha = startNumber;
                double Beta = (endNumber - startNumber) / (endDate - startDate).Ticks;
                double Ticks = (DateTime.Now - startDate).Ticks;

                // The cast to int drops the fraction, so 451500.9 becomes "451500", which is
                // returned as its six digit characters.
                var rez = ((int)(Beta * Ticks + Alpha)).ToString();

                // The timer is created on the first read only, and kept in _numbersTimer so it stays alive.
                // Each tick raises a change notice from a thread-pool thread, and the binding then
                // reads this getter again, which works the number out anew.
                if (_numbersTimer == null) {
                    // update every 10 seconds
                    _numbersTimer = new Timer(o => Update(nameof(NumbersV2)), null, 10000, 10000);
                }

                return rez.ToCharArray();
            }
        }

        public object Content { get; set; }
        public string PreviousView { get; set; }
        public bool PreviousDisableMenu { get; set; }
        public bool PreviousBlurBackground { get; set; }
        public bool PreviousShowMenu { get; set; }

        private string FormatSize(long size)
        {
            var convert = new FileSizeConverter();
            return (string)convert.Convert(size, null, null, System.Globalization.CultureInfo.InvariantCulture);
        }

        private Timer _numbersTimer;

        /// <summary>
        /// Only messages with Show set act here; the Show = false message sent by Close is ignored.
        /// </summary>
        private void HandleUpgradeNowContentMessage(UpgradeNowContentMessage msg)
        {
            if (msg.Show)
            {
                Content = msg.Content;
                Update(nameof(Content));

                // The analytics label joins the lowercased origin and, when present, the
                // lowercased detail; for example, origin ProTools with no detail gives "upgrade
                // now protools".
                var upgradeNowSection = "upgrade now " +
                                        msg.Content.ToString().ToLower() +
                                        (msg.ContentDetail != ShowUpgradeNowMessageOriginDetail.None ? " " + msg.ContentDetail.ToString().ToLower() : string.Empty);

                MixpanelHelper.SendClickEvent(MixpanelService, upgradeNowSection);

                // Two boot optimizer origins share one text pair, as do the two device optimizer
                // origins; any origin not listed gets the general texts.
                switch (msg.Content)
                {
                    case ShowUpgradeNowMessageOrigin.ProEnergySaver:
                        Title = Localization.ProEnergySaverTitle;
                        SubTitle = Localization.ProEnergySaverSubtitle;
                        break;
                    case ShowUpgradeNowMessageOrigin.ProPowerBoost:
                        Title = Localization.ProPowerBoostTitle;
                        SubTitle = Localization.ProPowerBoostSubtitle;
                        break;
                    case ShowUpgradeNowMessageOrigin.ProBootOptimizerManual:
                    case ShowUpgradeNowMessageOrigin.ProBootOptimizerAutomatic:
                        Title = Localization.ProBootOptimizerTitle;
                        SubTitle = Localization.ProBootOptimizerSubtitle;
                        break;
                    case ShowUpgradeNowMessageOrigin.ProOnWatch:
                        Title = Localization.ProOnWatchTitle;
                        SubTitle = Localization.ProOnWatchSubtitle;
                        break;
                    case ShowUpgradeNowMessageOrigin.ProTools:
                        Title = Localization.ProToolsTitle;
                        SubTitle = Localization.ProToolsSubtitle;
                        break;
                    case ShowUpgradeNowMessageOrigin.ProDeviceOptimizer:
                    case ShowUpgradeNowMessageOrigin.ProDeviceOptimizerDone:
                        Title = Localization.ProDeviceOptimizerTitleGeneral;
                        SubTitle = Localization.ProDeviceOptimizerSubtitleGeneral;
                        break;
                    case ShowUpgradeNowMessageOrigin.ProStartupGuard:
                        Title = Localization.ProStartupGuardTitle;
                        SubTitle = Localization.ProStartupGuardSubtitle;
                        break;
                    default:
                        Title = Localization.ProGeneralTitle;
                        SubTitle = Localization.ProGeneralSubtitle;
                        break;
                }
                // Title and SubTitle are plain properties, so the view only sees the new texts
                // after these notices.
                Update(nameof(Title));
                Update(nameof(SubTitle));
            }
        }

        // revert function to go back to the previous page
        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            // Any refresh other than a license refresh is ignored. Close resets PreviousView to
            // null, so after one close a later license refresh does not call Close again.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                if (PreviousView != null && License.ValidPaid(LicenseService.GetLicense()))
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Sets the Previous* defaults and subscribes to both messages once the container is
        /// available.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            PreviousView = null;
            PreviousDisableMenu = true;
            PreviousBlurBackground = false;

            Messenger.Default.Register<UpgradeNowContentMessage>(this, HandleUpgradeNowContentMessage);
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
        }

        /// <summary>
        /// A new collection of twelve rows is built on each read, so changes made to a returned row
        /// are lost on the next read. Every row is marked as a pro feature; the free column holds
        /// UpTo90Percent, Limited or nothing, and the pro column is always empty.
        /// </summary>
        public ObservableCollection<FeatureInfo> Items {
            get {
                var features = new ObservableCollection<FeatureInfo> {
                    new FeatureInfo { ProFeature = true, Title = Localization.FeaturePrivateDataCleaning, Free = Localization.UpTo90Percent, Pro = string.Empty },
                    new FeatureInfo { ProFeature = true, Title = Localization.FeatureRegistryCleaning, Free = Localization.UpTo90Percent, Pro = string.Empty },
                    new FeatureInfo { ProFeature = true, Title = Localization.FeatureAdvancedCleaning, Free = string.Empty, Pro = string.Empty },
                    new FeatureInfo { ProFeature = true, Title = Localization.FeatureOnWatch, Free = string.Empty, Pro = string.Empty },
                    new FeatureInfo { ProFeature = true, Title = Localization.FeaturePerformaceImprover, Free = Localization.Limited, Pro = string.Empty },
                    new FeatureInfo { ProFeature = true, Title = Localization.FeatureBootOptimizer, Free = Localization.Limited, Pro = string.Empty },
                    new FeatureInfo { ProFeature = true, Title = Localization.FeatureStartupGuard, Free = Localization.Limited, Pro = string.Empty },
                    new FeatureInfo { ProFeature = true, Title = Localization.FeatureBatteryOptimizer, Free = Localization.Limited, Pro = string.Empty },
                    new FeatureInfo { ProFeature = true, Title = Localization.FeatureDiskMaintenance, Free = Localization.Limited, Pro = string.Empty },
                    new FeatureInfo { ProFeature = true, Title = Localization.FeatureDefragmenter, Free = string.Empty, Pro = string.Empty },
                    new FeatureInfo { ProFeature = true, Title = Localization.Feature30MoreTools, Free = string.Empty, Pro = string.Empty },
                    new FeatureInfo { ProFeature = true, Title = Localization.FeatureCustomerSupport, Free = string.Empty, Pro = string.Empty }
                };

                return features;
            }
        }

        /// <summary>
        /// Maps five icon characters to feature texts, built anew on each read. ItemsV3 and ItemsV4
        /// use the same five keys with different texts; a repeated key would make the initializer
        /// throw.
        /// </summary>
        public Dictionary<char, string> ItemsV2 {
            get {
                var featuresV2 = new Dictionary<char, string> {
                    { '\uE092', Localization.UpgradeNowV2Feature1 },
                    { '\uE028', Localization.UpgradeNowV2Feature2 },
                    { '\uE093', Localization.UpgradeNowV2Feature3 },
                    { '\uE094', Localization.UpgradeNowV2Feature4 },
                    { '\uE095', Localization.UpgradeNowV2Feature5 }
                };

                return featuresV2;
            }
        }

        public Dictionary<char, string> ItemsV3 {
            get {
                var featuresV3 = new Dictionary<char, string> {
                    { '\uE092', Localization.UpgradeNowV3Feature1 },
                    { '\uE028', Localization.UpgradeNowV3Feature2 },
                    { '\uE093', Localization.UpgradeNowV3Feature3 },
                    { '\uE094', Localization.UpgradeNowV3Feature4 },
                    { '\uE095', Localization.UpgradeNowV3Feature5 }
                };

                return featuresV3;
            }
        }

        public Dictionary<char, string> ItemsV4 {
            get {
                var featuresV4 = new Dictionary<char, string> {
                    { '\uE092', Localization.UpgradeNowV4Feature1 },
                    { '\uE028', Localization.UpgradeNowV4Feature2 },
                    { '\uE093', Localization.UpgradeNowV4Feature3 },
                    { '\uE094', Localization.UpgradeNowV4Feature4 },
                    { '\uE095', Localization.UpgradeNowV4Feature5 }
                };

                return featuresV4;
            }
        }

        /// <summary>
        /// The parameter is the page variant name that goes into the skip analytics event.
        /// </summary>
        public ICommand CloseCommand => this.GetCommand<string>("CloseCommand", (PageVariantName) =>
        {
            MixpanelHelper.SendSkipUpgradeClickEvent(MixpanelService, PageVariantName);

            Close();
        });

        /// <summary>
        /// The purchase link is opened through TaskFactory.Start, while Thread.Sleep blocks the
        /// thread running the command for two seconds before the page closes.
        /// </summary>
        public ICommand UpgradeToProCommand => this.GetCommand<string>("UpgradeToProCommand", (PageVariantName) =>
        {
            MixpanelHelper.SendUpgradeClickEvent(MixpanelService, PageVariantName);

            TaskFactory.Start("ShowUpgradeToProUrl", () => ProductUrl.OpenBuyUrl(this.Container));

            Thread.Sleep(2000);

            Close();
        });

        /// <summary>
        /// If no MainWindowViewModel can be resolved, nothing happens at all: the view stays, the
        /// Previous* values are kept and no hide message is sent.
        /// </summary>
        private void Close()
        {
            var mainWindowViewModel = this.Container.IsRegistered<object>(nameof(MainWindowViewModel)) ? this.Container.Resolve<object>(nameof(MainWindowViewModel)) as MainWindowViewModel : null;
            if (mainWindowViewModel != null)
            {
                // Restores the stored view with a curtain animation, passing blur, menu-disable
                // and menu-show flags.
                mainWindowViewModel.SetContentView(PreviousView, PanelAnimationInfo.Animation.Curtain, PanelAnimationInfo.Direction.Up, PreviousBlurBackground, PreviousDisableMenu, PreviousShowMenu);
                PreviousView = null;
                PreviousDisableMenu = true;
                PreviousBlurBackground = false;
                PreviousShowMenu = true;

                // Tells other subscribers the upgrade page is hidden, with no content origin.
                Messenger.Default.Send(new UpgradeNowContentMessage() { Show = false, Content = ShowUpgradeNowMessageOrigin.None });
            }
        }
    }
}
