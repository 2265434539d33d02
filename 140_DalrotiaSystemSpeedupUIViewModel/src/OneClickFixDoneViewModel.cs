/*
 * View model for the screen shown after a one-click fix run. It turns the last cleaning statistics
 * into summary text and offers navigation commands. `OnShowView` loads the statistics from the
 * statistics service, raises change notifications for the bound properties, and may announce that
 * the device is in good shape. `OnHideView` resets the counters and mode. Separately, a
 * `OneClickFixDoneModeMessage` sets the mode and the potential cleaning size, which switch between
 * the default and upsell layouts. Every command also sends a Mixpanel click event before switching
 * the main window content.
 */
using System.Windows;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Common.Messaging;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class OneClickFixDoneViewModel : ViewModel2, IViewModelEvents
    {
        public ICommand AdvancedSettingsCommand
        {
            get
            {
                return GetCommand("AdvancedSettingsCommand", () =>
                    {
                        MixpanelHelper.SendClickEvent(MixpanelService, "one click fix activate onwatch");

                        // The resolved object is discarded; only the resolution itself happens
                        // here, before the message below is sent.
                        Container.Resolve<object>("ActivateOnWatchViewModel");
                        Messenger.Default.Send(new ActivateOnWatchMessage() {NextView = "OneClickFixOverview"});
                        ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView(
                            "ActivateOnWatch", PanelAnimationInfo.Animation.Dissolve,
                            PanelAnimationInfo.Direction.Right, 0.5, 0, 0.5);
                    });
            }
        }

        public ICommand DoneCommand
        {
            get
            {
                return GetCommand("DoneCommand", () =>
                    {
                        MixpanelHelper.SendClickEvent(MixpanelService, "one click fix done");

                        ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("OneClickFixOverview",
                              PanelAnimationInfo.Animation.Dissolve, PanelAnimationInfo.Direction.Right, false);
                    });
            }
        }

        public ICommand GetProCommand
        {
            get
            {
                return GetCommand("GetProCommand", () =>
                    {
                        MixpanelHelper.SendUpgradeClickEvent(MixpanelService, "OneClickFixDone");

                        ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("OneClickFixOverview",
                              PanelAnimationInfo.Animation.Dissolve, PanelAnimationInfo.Direction.Right, false);
                        // Sent after the view switches back to the overview, so the upgrade prompt
                        // opens over that view.
                        Messenger.Default.Send(new ShowUpgradeNowMessage() { Origin = ShowUpgradeNowMessageOrigin.OneClickFixDone });
                    });
            }
        }

        /// <summary>
        /// Filled from `LastRepairCanceled` in `OnShowView`. `OnHideView` does not reset it.
        /// </summary>
        private bool _cancelled = false;

        /// <summary>
        /// Filled by Unity property injection after construction, so it is not available inside the
        /// constructor.
        /// </summary>
        [Dependency] // ReSharper disable once MemberCanBePrivate.Global
        public IStatisticsServiceClient StatisticsService { get; set; }

        private long _sizeCleaned = 0;
        private long _itemsCleaned = 0;
        /// <summary>
        /// These counters change only through the plain setters, `OnShowView` and `OnHideView`, and
        /// the setters raise no change notification.
        /// </summary>
        private long _sizeFound = 0;

        // ReSharper disable once MemberCanBePrivate.Global
        [Dependency] // ReSharper disable once MemberCanBePrivate.Global
        public ISettingsServiceClient SettingsService { get; set; }

        // ReSharper disable once MemberCanBePrivate.Global
        [Dependency] // ReSharper disable once MemberCanBePrivate.Global
        public IMixpanelServiceClient MixpanelService { get; set; }

        public long SizeCleaned
        {
            get { return _sizeCleaned; }
            set { _sizeCleaned = value; }
        }

        public long ItemsCleaned
        {
            get { return _itemsCleaned; }
            set { _itemsCleaned = value; }
        }

        public long SizeFound
        {
            get { return _sizeFound; }
            set { _sizeFound = value; }
        }

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        private bool IsDeviceInGoodShape()
        {
            // True when nothing was found, or when at least 75% of the found size was cleaned.
            // With 200 MB found and 160 MB cleaned the value is 80, so the result is true.
            return _sizeFound == 0 || 100.0 / _sizeFound * _sizeCleaned >= 75;
        }

        public string TotalSizeCleanedText
        {
            get
            {
                // Checked in priority order: a cleaned size of at least 50 MiB (52,428,800 bytes)
                // shows the size formatted for the UI culture, then an item count of at least 50
                // (or a cancelled run) shows the count, and otherwise a short message or nothing
                // appears.
                if (_sizeCleaned >= 50 * 1024 * 1024)
                {
                    var size = (new FileSizeConverter()).Convert(_sizeCleaned, null, null, System.Globalization.CultureInfo.CurrentUICulture);
                    return string.Format(Localization.CleanDoneTotalAmountCleaned, size);
                }
                if (_itemsCleaned >= 50 || _cancelled)
                {
                    return string.Format(Localization.CleanDoneItemsCleaned, _itemsCleaned);
                }

                // When `SizeFound` is 0 the logged factor comes out as Infinity or NaN, because
                // double division by zero does not throw.
                Log.Verbose(LogModule.LogModuleOSC, string.Format("TotalSizeCleaned: Cancelled: {0}, SizeFound: {1}, SizeCleaned: {2}, Factor: {3}", _cancelled, _sizeFound, _sizeCleaned, 100.0 / _sizeFound * _sizeCleaned));

                return _cancelled || !IsDeviceInGoodShape() ? string.Empty : Localization.CleanDoneLessItems;
            }
        }

        public bool AdvancedSettingsVisible
        {
            // Shown only when OnWatch is stored as disabled ("0"); a missing value defaults to
            // "1", which keeps the option hidden.
            get { return SettingsService.GetValue(new SettingsGetArgs() { Section = "SystemCare", Key = "OnWatchEnabled", Default = "1" }).Value == "0"; }
        }

        private OneClickFixDoneMode _mode;
        private long _potentialCleaningSize;

        public OneClickFixDoneViewModel()
        {
            // Registered at construction, so a mode message can arrive before the view is shown.
            Messenger.Default.Register<OneClickFixDoneModeMessage>(this, OnOneClickFixDoneModeMessage);
        }

        public OneClickFixDoneMode Mode
        {
            get { return _mode; }
            // The setter raises notifications for the three properties derived from the mode, so
            // the layout flags and subtitle rebind.
            set
            {
                _mode = value;
                Update("PotentialCleaningText");
                Update("DefaultMode");
                Update("UpsellMode");
            }
        }

        public bool DefaultMode
        {
            get { return _mode == OneClickFixDoneMode.Default; }
        }

        public bool UpsellMode
        {
            get { return _mode == OneClickFixDoneMode.Upsell; }
        }

        public string PotentialCleaningText
        {
            get 
            {
                // Sizes of at least 100 MiB are put into the subtitle, formatted with the
                // invariant culture; smaller sizes use the generic subtitle.
                if (_potentialCleaningSize >= 100 * 1024 * 1024)
                {
                    var img = (new FileSizeConverter()).Convert(_potentialCleaningSize, null, null, System.Globalization.CultureInfo.InvariantCulture) as string;
                    return string.Format(Localization.CleanDoneUpsellSubtitle1, img);
                }
                return Localization.CleanDoneUpsellSubtitle2;
            }
        }

        public bool OnShowView()
        {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, "one click fix done");
            // Reads the most recent run of the base cleaner; the found size comes from the last
            // scan, and the cleaned values from the last repair.
            var statistics = StatisticsService.GetCleaner(new StatisticsGetCleanerArgs()
            {
                Name = CleanerName.Base.ToString(),
                Filter = StatisticsFilter.Last
            });
            SizeCleaned = statistics.LastRepairRepairedSize;
            ItemsCleaned = statistics.LastRepairRepairedItems;
            SizeFound = statistics.LastScanFoundSize;
            _cancelled = statistics.LastRepairCanceled;
            Update("TotalSizeCleanedText");
            Update("AdvancedSettingsVisible");
            Update("PotentialCleaningText");
            Update("DefaultMode");
            Update("UpsellMode");

            // The good-shape message is sent only for runs that were not cancelled, and it uses
            // the same 75% rule as the text.
            if (!_cancelled && IsDeviceInGoodShape())
            {
                Messenger.Default.Send(new DeviceInGoodShapeMessage());
            }

            return true;
        }

        public void OnHideView()
        {
            _sizeCleaned = 0;
            _itemsCleaned = 0;
            _sizeFound = 0;
            _potentialCleaningSize = 0;
            // Assigned through the property so the mode-dependent bindings also reset.
            Mode = OneClickFixDoneMode.Default;
        }

        private  void OnOneClickFixDoneModeMessage(OneClickFixDoneModeMessage msg)
        {
            _potentialCleaningSize = msg.PotentialCleaningSize;
            Mode = msg.Mode;
        }
    }
}
