/*
 * Shows the closing summary after an automatic cleaner run and offers two ways onward. OnShowView
 * pulls the last auto-cleaner statistics from the statistics service into the three counters and
 * the cancelled flag. It then raises change notifications so the view re-reads
 * TotalAmountCleanedText and AdvancedSettingsVisible, and OnHideView zeroes the counters again.
 * TotalAmountCleanedText picks one of several localized messages from those counters. DoneCommand
 * slides back to the AdvancedCleaner view, while ScheduleCommand sends an ActivateOnWatchMessage
 * and slides to the ActivateOnWatch view.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.Styles.Standard;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class AdvancedCleanerDoneViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Set only in OnShowView from the last repair's cancel flag; OnHideView leaves it alone,
        /// and the next OnShowView overwrites it.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// Byte count repaired, item count repaired and byte count found by the last scan, all
        /// taken from one statistics response in OnShowView.
        /// </summary>
        private long _amountCleaned;
        private long _itemsCleaned;
        private long _amountFound;

        [Dependency]
        public IStatisticsServiceClient StatisticsService
        {
            get;
            set;
        }

        [Dependency]
        public ISettingsServiceClient SettingsService
        {
            get;
            set;
        }

        public ICommand ScheduleCommand
        {
            get
            {
                return GetCommand("ScheduleCommand", () =>
                                                         {
                                                             // The resolved instance is discarded; the call only
                                                             // has the container produce it before the message
                                                             // below is sent.
                                                             Container.Resolve<object>("ActivateOnWatchViewModel");
                                                             Messenger.Default.Send(new ActivateOnWatchMessage
                                                                                        {
                                                                                            NextView = "AdvancedCleaner"
                                                                                        });
                                                             var mainViewModel = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
                                                             mainViewModel.SetContentView("ActivateOnWatch",
                                                                                     PanelAnimationInfo.Animation.Slide,
                                                                                     PanelAnimationInfo.Direction.Right, 0.5, 0, 0.5, true, true, true);
                                                         });
            }
        }
        public ICommand DoneCommand
        {
            get
            {
                return GetCommand("DoneCommand", () =>
                {
                    var mainViewModel = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
                    // Goes back to the cleaner start page, sliding in the same direction as the
                    // forward navigation.
                    mainViewModel.SetContentView("AdvancedCleaner",
                        PanelAnimationInfo.Animation.Slide,
                        PanelAnimationInfo.Direction.Right, false);
                });
            }
        }

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        public string TotalAmountCleanedText
        {
            get
            {
                // Rules are checked in order and the first match wins, so 60 MiB cleaned gives the
                // size-formatted message whatever the item count or cancel state.
                if (_amountCleaned >= 1024 * 1024 * 50) // >= 50MiB
                {
                    var format = Localization.CleanDoneTotalAmountCleaned;
                    var size = new FileSizeConverter().Convert(_amountCleaned, null, null, CultureInfo.CurrentUICulture);
                    return string.Format(format, size);
                }

                // Below 50 MiB, the item count is shown when at least 50 items were repaired or
                // the run was cancelled; for example, 10 MiB and 12 items after a cancel gives the
                // items message with 12.
                if (_itemsCleaned >= 50 || _cancelled)
                {
                    var format = Localization.CleanDoneItemsCleaned;
                    return string.Format(format, _itemsCleaned);
                }

                // The logged factor is the cleaned share of the found size in percent. With
                // nothing found, the double division throws no exception and only puts a
                // non-finite value into the log.
                Log.Verbose(LogModule.GUI, string.Format("TotalAmountCleaned: Cancelled: {0}, AmountFound: {1}, AmountCleaned: {2}, Factor: {3}", _cancelled, _amountFound, _amountCleaned, 100.0 / _amountFound * _amountCleaned));

                // Returns no text when less than 75 percent of the found size was cleaned: found
                // 1000 and cleaned 700 gives 70, so the text is empty. The _amountFound > 0 check
                // keeps a zero-found run out of the percentage test, so such a run falls through
                // to the less-items message.
                if (_cancelled ||
                    (_amountFound > 0 && 100.0/_amountFound*_amountCleaned < 75))
                {
                    return string.Empty;
                }

                return Localization.CleanDoneLessItems;
            }
        }

        /// <summary>
        /// These plain setters raise no change notification, which is why OnShowView calls Update
        /// for the text property after setting all three.
        /// </summary>
        public long AmountCleaned
        {
            get { return _amountCleaned; }
            set { _amountCleaned = value; }
        }

        public long ItemsCleaned
        {
            get { return _itemsCleaned; }
            set { _itemsCleaned = value; }
        }

        public long AmountFound
        {
            get { return _amountFound; }
            set { _amountFound = value; }
        }

        /// <summary>
        /// True only when the stored OnWatchEnabled value is exactly "0". A missing key falls back
        /// to "1" and yields false, and the settings service is asked on every read.
        /// </summary>
        public bool AdvancedSettingsVisible
        {
            get
            {
                var response = SettingsService.GetValue(new SettingsGetArgs
                {
                    Section = "SystemCare",
                    Key = "OnWatchEnabled",
                    Default = "1"
                });
                return response.Value == "0";
            }
        }

        /// <summary>
        /// All counters and the flag are assigned before the Update calls, so the text getter
        /// always works on values from a single statistics response.
        /// </summary>
        public bool OnShowView()
        {
            var response = StatisticsService.GetCleaner(new StatisticsGetCleanerArgs
                                                           {
                                                               Name = CleanerName.Cleaner.ToString(),
                                                               Filter = StatisticsFilter.LastAutoCleaner
                                                           });
            AmountCleaned = response.LastRepairRepairedSize;
            ItemsCleaned = response.LastRepairRepairedItems;
            AmountFound = response.LastScanFoundSize;
            _cancelled = response.LastRepairCanceled;
            Update("TotalAmountCleanedText");
            Update("AdvancedSettingsVisible");
            return true;
        }

        /// <summary>
        /// Zeroes the counters so figures are not kept between showings; the cancelled flag stays
        /// until the next OnShowView replaces it.
        /// </summary>
        public void OnHideView()
        {
            _amountCleaned = 0;
            _itemsCleaned = 0;
            _amountFound = 0;
        }
    }
}
