/*
 * Shows the trace counts found for each scanner, lets the user pick which scanners to clean and
 * saves each pick in settings. The item list is built once in the constructor, which also
 * registers for the initialize and update messages. The initialize message fills in every count
 * and reloads each pick. The update message asks again for one scanner's summary, on a background
 * task. During either bulk update a counter mutes the per-item change handler, and a single
 * UpdateUI call on the dispatcher then refreshes the title, the percentage and the clean command.
 * The commands save the picks and move to the cleaning, dashboard, categories or detail page,
 * resolving the target view model before they send its initialize message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.Infrastructure.Presentation.Delegations;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Text = Dalrotia.PrivacyPal.UI.Resources.Text; // the code names it Text.Localization
using Microsoft.Practices.Unity;
using System.Windows.Threading;


namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class SelectDigitalTracesViewModel : ViewModel2, IViewModelEvents
    {
        [Dependency]
        public ICleanerItemsServiceClient CleanerItemsService { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        [Dependency]
        public IDigitalTracesAppsInfoServiceClient AppInfoService { get; set; }

        /// <summary>
        /// The command can run only while the summed SelectedTraces count is above zero. UpdateUI
        /// asks it to check this again after counts change.
        /// </summary>
        public ICommand DoItCommand
        {
            get
            {
                return GetCommand("DoItCommand",
                        DoIt,
                        () => GetSelectedTraces() > 0);
            }
        }
        
        /// <summary>
        /// Sends the scanners whose Selected flag is true, in the order of Items. Resolving
        /// CleaningViewModel first means it is already registered when the message is sent.
        /// </summary>
        private void DoIt()
        {
            MixpanelService.SendClickEvent(new MixpanelEventSectionArgs { Section = "clean digital traces" });

            SaveItemsSelected();

            Container.Resolve<Object>("CleaningViewModel");
            Messenger.Default.Send(new TracesCleanInitializeMessage
            {
                Cleaners = Items.Where(item => item.Selected).Select(item => item.Scanner).ToList()
            });

            ((MainWindowViewModel) Container.Resolve<Object>("MainWindowViewModel")).SetContentView("Cleaning",
                PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Right);
        }

        /// <summary>
        /// Stores the current picks before going to the dashboard, so that the next initialize
        /// message reads them back.
        /// </summary>
        public ICommand SkipCommand
        {
            get
            {
                return GetCommand("GotItCommand",
                    () =>
                    {
                        MixpanelService.SendClickEvent(new MixpanelEventSectionArgs { Section = "skip digital traces" });

                        SaveItemsSelected();

                        ((MainWindowViewModel)Container.Resolve<Object>("MainWindowViewModel")).SetContentView("DashBoard",
                            PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Right);
                    });
            }
        }

        /// <summary>
        /// Takes the clicked item as its parameter. The click event is sent even when the item is
        /// null, and only after that does the command stop.
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                return GetCommand<DigitalTraceListItem>("EditCommand",
                    (item) =>
                    {
                        MixpanelService.SendClickEvent(new MixpanelEventSectionArgs { Section = "digital traces edit category" });

                        if (item == null)
                        {
                            return;
                        }
                                             
                        SaveItemsSelected();
                        
                        // A scanner that reports categories opens the categories page. Any other
                        // scanner goes straight to the detail page with an empty category.
                        if (CleanerItemsService.HasCategories(
                            new CleanerHasCategoriesArgs { Cleaner = item.Scanner }).HasCategories)
                        {
                            Container.Resolve<Object>("DigitalTracesCategoriesViewModel");
                            Messenger.Default.Send(new TracesShowCategoriesInitializeMessage { Cleaner = item.Scanner, Title = item.Caption});

                            ((MainWindowViewModel)Container.Resolve<Object>("MainWindowViewModel"))
                                .SetContentView("DigitalTracesCategories", PanelAnimationInfo.Animation.Slide,
                                    PanelAnimationInfo.Direction.Right);
                        }
                        else
                        {                            
                            Container.Resolve<Object>("DigitalTracesResultDetailViewModel");
                            Messenger.Default.Send(new TracesShowDetailsInitializeMessage
                                {
                                    Title = item.Caption, 
                                    Cleaner = item.Scanner,
                                    HasCategories = false,
                                    Category = String.Empty
                                });

                            ((MainWindowViewModel)Container.Resolve<Object>("MainWindowViewModel"))
                                .SetContentView("DigitalTracesResultDetail", PanelAnimationInfo.Animation.Slide,
                                    PanelAnimationInfo.Direction.Right);
                        }
                    });
            }
        }
        
        /// <summary>
        /// Released by the summary handler. It is reset before each query, and with one event
        /// shared, GetCleanerSummary must not run twice at once.
        /// </summary>
        private readonly ManualResetEvent _cleanerGetSummaryEvent = new ManualResetEvent(false);

        /// <summary>
        /// Stays null until InitItems runs, and InitItems builds the list only while it is null, so
        /// each instance keeps one list.
        /// </summary>
        public List<DigitalTraceListItem> Items { get; set; }

        public String Title
        {
            get
            {
                // The number shown is the summed SelectedTraces, not the number of checked
                // scanners.
                return String.Format(Text.Localization.SelectDigitalTracesTitle, GetSelectedTraces());
            }
        }

        /// <summary>
        /// Gives 0.6 times the share of traces not selected. For example, 200 traces with 50
        /// selected gives 0.6 × (1 − 0.25) = 0.45. With no traces at all it gives 0, which also
        /// avoids dividing by zero.
        /// </summary>
        public double PercentTraces
        {
            get
            {
                if (GetAllTraces() > 0)
                {
                    return 0.6*(1d - (double) GetSelectedTraces() / (double) GetAllTraces());
                }
                return 0d;
            }
        }

        /// <summary>
        /// Registration happens before any message is sent, because the code that sends a message
        /// resolves this view model first.
        /// </summary>
        public SelectDigitalTracesViewModel()
        {
            Messenger.Default.Register<TracesSelectInitializeMessage>(this, HandleTracesSelectInitializeMessage);
            Messenger.Default.Register<TracesSelectUpdateMessage>(this, HandleTracesSelectUpdateMessage);
            InitItems();            
        }

        public bool OnShowView()
        {
            return true;
        }

        public void OnHideView()
        { }
        
        /// <summary>
        /// Counts bulk updates in progress. While it is above zero, changes to single items do not
        /// refresh the UI one at a time.
        /// </summary>
        private int _itemChangedLockedCount;
        private void InitItems()
        {
            if (Items != null)
            {
                return;
            }

            // Note: The order here is important.
            Items = new List<DigitalTraceListItem>
                {
                    new DigitalTraceListItem
                        {
                            // Of the six items, only BrowserCache is selected by default. All
                            // counts start at zero until the initialize message arrives.
                            Scanner = MasterScannerScanner.BrowserCache,
                            SelectedDefault = true,
                            Caption = Text.Localization.SelectDigitalTracesBrowserCache,
                            AllTraces = 0,
                            SelectedTraces = 0,
                            EditVisible = true,
                            EditCommand = EditCommand,
                            ShowToolTip = true,
                        },
                    new DigitalTraceListItem
                        {
                            Scanner = MasterScannerScanner.BrowserCookies,
                            SelectedDefault = false,
                            Caption = Text.Localization.SelectDigitalTracesBrowserCookies,
                            AllTraces = 0,
                            SelectedTraces = 0,
                            EditVisible = true,
                            EditCommand = EditCommand,
                            ShowToolTip = true,
                        },
                    new DigitalTraceListItem
                        {
                            Scanner = MasterScannerScanner.BrowserHistory,
                            SelectedDefault = false,
                            Caption = Text.Localization.SelectDigitalTracesBrowserHistory,
                            AllTraces = 0,
                            SelectedTraces = 0,
                            EditVisible = true,
                            EditCommand = EditCommand,
                            ShowToolTip = true,
                        },
                    new DigitalTraceListItem
                        {
                            Scanner = MasterScannerScanner.BrowserSessionInput,
                            SelectedDefault = false,
                            Caption = Text.Localization.SelectDigitalTracesSessionInput,
                            AllTraces = 0,
                            SelectedTraces = 0,
                            EditVisible = true,
                            EditCommand = EditCommand,
                            ShowToolTip = true,
                        },
                    new DigitalTraceListItem
                        {
                            Scanner = MasterScannerScanner.ChatLogs,
                            SelectedDefault = false,
                            Caption = Text.Localization.SelectDigitalTracesChatLogs,
                            AllTraces = 0,
                            SelectedTraces = 0,
                            EditVisible = true,
                            EditCommand = EditCommand,
                            ShowToolTip = true,
                        },
                    new DigitalTraceListItem
                        {
                            Scanner = MasterScannerScanner.ApplicationUsage,
                            SelectedDefault = false,
                            Caption = Text.Localization.SelectDigitalTracesApplicationUsage,
                            AllTraces = 0,
                            SelectedTraces = 0,
                            EditVisible = true,
                            EditCommand = EditCommand,
                            ShowToolTip = true,
                        },                    
                };

            // Each item reports its own changes, and after the batch updates this handler is what
            // refreshes the totals.
            foreach (DigitalTraceListItem item in Items)
            {
                item.ItemChanged += TraceItemChangedHandler;
            }
        }

        /// <summary>
        /// Runs whenever the message is sent; for the scanning page, that is on its background
        /// task. The finally block always unmutes the handler, even if a settings call throws.
        /// </summary>
        private void HandleTracesSelectInitializeMessage(TracesSelectInitializeMessage msg)
        {
            _itemChangedLockedCount++;
            try
            {
                foreach (DigitalTraceListItem item in Items)
                {
                    // A scanner that is missing from the map, or mapped to null because its
                    // summary failed, shows 0 of 0 traces.
                    if (msg.ScannerData.ContainsKey(item.Scanner) && msg.ScannerData[item.Scanner] != null)
                    {
                        item.AllTraces = msg.ScannerData[item.Scanner].ItemsCount;
                        item.SelectedTraces = msg.ScannerData[item.Scanner].ItemsCheckedCount;
                    }
                    else
                    {
                        item.AllTraces = 0;
                        item.SelectedTraces = 0;
                    }

                    // The key joins the scanner's name with "Selected", for example
                    // "BrowserCacheSelected". The item's default is passed as "1" or "0".
                    var result = SettingsService.GetValue(new SettingsGetArgs
                        {
                            Section = "UserInterface",
                            Key = item.Scanner + "Selected",
                            Default = item.SelectedDefault ? "1" : "0"
                        });

                    // Only a successful read that returns "1" selects the item. Any failure or
                    // other value clears it.
                    item.Selected = result.Response == EResponse.Success && result.Value.Equals("1");
                }
            }
            finally
            {
                _itemChangedLockedCount--;
            }
            // Runs one UpdateUI call on the UI thread after all items have been set.
            Container.Resolve<Dispatcher>().Invoke(UpdateUI);
        }

        /// <summary>
        /// Runs on the thread that changed the item.
        /// </summary>
        private void TraceItemChangedHandler(DigitalTraceListItem item)
        {
            if (_itemChangedLockedCount > 0)
            {
                return;
            }
            UpdateUI();
        }
        
        private long GetAllTraces()
        {
            // Sums the counts of all items, whatever their Selected flag.
            return Items.Sum(item => item.AllTraces);
        }

        private long GetSelectedTraces()
        {
            return Items.Sum(item => item.SelectedTraces);
        }

        /// <summary>
        /// Writes every item under the same key and value format that the initialize handler reads.
        /// </summary>
        private void SaveItemsSelected()
        {
            foreach (var item in Items)
            {
                SettingsService.SetValue(new SettingsSetArgs
                    {
                        Section = "UserInterface",
                        Key = item.Scanner + "Selected",
                        Value = item.Selected ? "1" : "0"
                    });
            }
        }

        /// <summary>
        /// Works the same way as the summary wait on the scanning page. It returns a Fail response
        /// if the query is refused, and otherwise blocks until the handler stores the reply.
        /// </summary>
        private CleanerItemsSummaryResponse GetCleanerSummary(MasterScannerScanner cleaner)
        {
            _cleanerGetSummaryEvent.Reset();
            CleanerItemsService.OnItemsSummary += CleanerItemsServiceOnItemsSummary;
            if (CleanerItemsService.QueryItemsSummary(new CleanerGetResultItemsArgs
                {
                    Cleaner = cleaner
                }).Response != EResponse.Success)
            {
                return new CleanerItemsSummaryResponse {Response = EResponse.Fail};
            }
            _cleanerGetSummaryEvent.WaitOne();
            return _cleanerGetSummaryResult;
        }

        private void CleanerItemsServiceOnItemsSummary(object sender, CleanerItemsSummaryResponse summary)
        {
            CleanerItemsService.OnItemsSummary -= CleanerItemsServiceOnItemsSummary;
            _cleanerGetSummaryResult = summary;
            // A Busy reply counts as Success, so its counts are still applied.
            if (_cleanerGetSummaryResult.Response == EResponse.Busy)
            {
                _cleanerGetSummaryResult.Response = EResponse.Success;
            }
            _cleanerGetSummaryEvent.Set();
        }

        private CleanerItemsSummaryResponse _cleanerGetSummaryResult;

        /// <summary>
        /// The summary call blocks, so the work runs on a task instead of on the message sender's
        /// thread.
        /// </summary>
        private void HandleTracesSelectUpdateMessage(TracesSelectUpdateMessage msg)
        {
            TaskFactory.Start("HandleTracesSelectUpdateMessage", () =>
            {
                _itemChangedLockedCount++;
                try
                {
                    foreach (DigitalTraceListItem item in Items.Where(item => item.Scanner.Equals(msg.Cleaner)))
                    {
                        var response = GetCleanerSummary(msg.Cleaner);
                        // When the reply is not Success, the item keeps the counts it had before.
                        if (response.Response == EResponse.Success)
                        {
                            item.AllTraces = response.ItemsCount;
                            item.SelectedTraces = response.ItemsCheckedCount;
                        }
                    }
                }
                finally
                {
                    _itemChangedLockedCount--;
                }
                Container.Resolve<Dispatcher>().Invoke(UpdateUI);
            });
        }

        /// <summary>
        /// Refreshes the bound Title and PercentTraces and asks DoItCommand to check again whether
        /// it can run.
        /// </summary>
        private void UpdateUI()
        {
            Update("Title");
            Update("PercentTraces");
            DoItCommand.UpdateCommand();
        }
    }
}
