/*
 * Decides whether a close-browsers prompt must be shown before a scan, then watches the listed
 * browsers until they close. CanShowDialog resets state and queries result categories through
 * ResultItemsService. It blocks for up to 10 seconds on _resetEvent until
 * OnQueryCategoriesFinished fills _selectedApplications. UpdateMessage then asks UtilsService
 * which of those are running and publishes them to RunningApplications on the dispatcher. While
 * any are running, a background task re-checks every 200 ms and hides the dialog once none run and
 * the view is shown. HideDialog stops that task and sends one CloseDialogMessage whose result
 * comes from _canceled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Common.Messaging;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Close Browsers Dialog ViewModel
    /// </summary>
    public class CloseBrowsersDialogViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Each member gets its own case in AddBrowserToApplications. The non-quick-scan path adds
        /// every value through Enum.GetValues, so a new member needs a matching case there, or it
        /// adds nothing.
        /// </summary>
        private enum BrowserApplication
        {
            Chrome,
            InternetExplorer,
            Firefox,
            Opera,
            Safari,
            Edge,
            EdgeChromium,
            Vivaldi,
        }

        /// <summary>
        /// Starts as true so a dialog closed without Ignore, and without all browsers closing,
        /// reports Cancel. CanShowDialog sets it back to true on each run.
        /// </summary>
        private bool _canceled = true;

        #region private vars
        /// <summary>
        /// Stops the polling task. HideDialog sends its message only while this exists and is not
        /// yet canceled, so at most one message goes out per CanShowDialog call.
        /// </summary>
        CancellationTokenSource _cancelToken;
        /// <summary>
        /// Signaled by OnQueryCategoriesFinished to release the wait in LoadSelectedBrowsers.
        /// </summary>
        ManualResetEvent _resetEvent;
        /// <summary>
        /// Browsers picked from the category query; CanShowDialog sets it to null before each
        /// reload.
        /// </summary>
        private List<OpenApplication> _selectedApplications;
        private MasterScannerMode _scannerMode = MasterScannerMode.QuickScan;
        /// <summary>
        /// Kept by OnShowView and OnHideView; the automatic close in UpdateBrowsersList only fires
        /// while this is true.
        /// </summary>
        private bool _isShown = false;
        #endregion

        #region session commands

        /// <summary>
        /// Process request, cancel or continue
        /// </summary>
        /// <param name="cancel">true - cancel</param>
        private void ProcessCommand(bool cancel)
        {
            // true makes HideDialog send Cancel; false makes it send Yes.
            _canceled = cancel;
            HideDialog();
        }

        /// <summary>
        /// Get Ignore Command
        /// </summary>
        public ICommand IgnoreCommand
        {
            get { return base.GetCommand(() => { ProcessCommand(false); }); }
        }

        /// <summary>
        /// Get Cancel Command
        /// </summary>
        public ICommand CancelCommand
        {
            get { return base.GetCommand(() => { ProcessCommand(true); }); }
        }
        
        /// <summary>
        /// Get Close Browser Command
        /// </summary>
        public ICommand CloseBrowserCommand
        {
            get
            {
                // CanCloseApplications is a plain auto-property, so every change to it is followed
                // by UpdateCommand to refresh the button's enabled state.
                return base.GetCommand("CloseBrowserCommand", CloseSelectedBrowsers, () => CanCloseApplications);
            }
        }
        #endregion

        /// <summary>
        /// Instance of UtilsService.
        /// </summary>
        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        [Dependency]
        public IResultItemsServiceClient ResultItemsService { get; set; }

        /// <summary>
        /// Get if resume of operation is canceled by user
        /// </summary>
        public bool Canceled
        {
            get { return _canceled; }
        }

        /// <summary>
        /// Collection of open applications
        /// </summary>
        public ObservableCollection<OpenApplication> RunningApplications { get; set; }

        /// <summary>
        /// Set to true when the dialog is prepared and to false as soon as closing starts, so the
        /// close action runs once per showing.
        /// </summary>
        public bool CanCloseApplications { get; set; }

        /// <summary>
        /// Get texts resources 
        /// </summary>
        public object Texts
        {
            // Resolved from the container on every read.
            get { return this.Container.Resolve<Localization>(); }
        }

        #region Public methods
        

        /// <summary>
        /// Checks whether selected browsers are running and starts watching them
        /// </summary>
        /// <param name="mode">The scanner mode.</param>
        /// <returns>true - dialog should be shown, false - nothing to close</returns>
        public bool CanShowDialog(MasterScannerMode mode)
        {
            // Clears the previous run's list and result so they cannot leak into this check.
            _selectedApplications = null;
            _canceled = true;
            _scannerMode = mode;

            // Returns false when nothing was selected, including when the query timed out before
            // filling the list.
            if (LoadSelectedBrowsers() == 0) 
                return false;
            
            // Returns false when none of the selected browsers is running, so no prompt is needed.
            if (UpdateMessage() == 0) 
                return false;
            
            CanCloseApplications = true;
            CloseBrowserCommand?.UpdateCommand();

            // Creates a fresh token per call; the loop below runs until HideDialog cancels it.
            _cancelToken = new CancellationTokenSource();
            TaskFactory.Start(MethodBase.GetCurrentMethod()?.Name, () =>
            {
                while (!_cancelToken.IsCancellationRequested)
                {
                    // Waiting on the token's handle sleeps 200 ms but wakes at once on
                    // cancellation. The recheck that follows skips one more poll after HideDialog
                    // has run.
                    _cancelToken.Token.WaitHandle.WaitOne(200);
                    
                    if (!_cancelToken.IsCancellationRequested) 
                        UpdateBrowsersList();
                }
            }, _cancelToken.Token);

            return true;
        }

        private void UpdateBrowsersList()
        {
            // When the count reaches 0 while the view is visible, the dialog closes as if Ignore
            // was chosen, so the result is Yes. When the view is not shown, polling simply
            // continues.
            if (UpdateMessage() == 0
                && _isShown) 
            {
                _canceled = false;
                HideDialog();
            }
        }

        /// <summary>
        /// Loads the selected browsers.
        /// </summary>
        private int LoadSelectedBrowsers()
        {
            // Subscribes before querying so the completion event cannot be missed; the handler
            // unsubscribes itself.
            ResultItemsService.OnQueryCategoriesFinished += OnQueryCategoriesFinished;

            _resetEvent = new ManualResetEvent(false);
            _selectedApplications = new List<OpenApplication>();
            ResultItemsService.QueryCategories(new QueryCategoriesArgs
            {
                Mode = _scannerMode
            });

            // Waits at most 10000 ms. On timeout the count holds whatever had been added by then.
            _resetEvent.WaitOne(10000);

            Log.Verbose(LogModule.CloseBrowsersDialogViewModel, $"Selected applications to wait for closing: {_selectedApplications.Count}");

            return _selectedApplications.Count;
        }

        /// <summary>
        /// Matches when the subcategory contains the id and no application with the same display
        /// name is in the list yet. This keeps duplicates out; Edge and EdgeChromium share the name
        /// "Edge", so only one of them can be added.
        /// </summary>
        private bool ContainsBrowser(ResultSubcategory subcategory, string browserId, string browserName)
        {
            return subcategory.Subcategory.Contains(browserId)
                   && _selectedApplications.All(a => a.Name != browserName);
        }

        /// <summary>
        /// Builds the OpenApplication for one browser. Edge lists two process names, and a browser
        /// counts as open when any of its names is running.
        /// </summary>
        private void AddBrowserToApplications(BrowserApplication browser)
        {
            switch (browser)
            {
                case BrowserApplication.Chrome:
                    _selectedApplications.Add(new OpenApplication
                    {
                        Name = "Chrome",
                        ProcessName = new List<string> { "chrome.exe" }
                    });
                    break;
                case BrowserApplication.InternetExplorer:
                    _selectedApplications.Add(new OpenApplication
                    {
                        Name = "Internet Explorer",
                        ProcessName = new List<string> { "iexplore.exe" }
                    });
                    break;
                case BrowserApplication.Firefox:
                    _selectedApplications.Add(new OpenApplication
                    {
                        Name = "Firefox",
                        ProcessName = new List<string> { "firefox.exe" }
                    });
                    break;
                case BrowserApplication.Opera:
                    _selectedApplications.Add(new OpenApplication
                    {
                        Name = "Opera",
                        ProcessName = new List<string> { "opera.exe" }
                    });
                    break;
                case BrowserApplication.Safari:
                    _selectedApplications.Add(new OpenApplication
                    {
                        Name = "Safari",
                        ProcessName = new List<string> { "safari.exe" }
                    });
                    break;
                case BrowserApplication.Edge:
                    _selectedApplications.Add(new OpenApplication
                    {
                        Name = "Edge",
                        ProcessName = new List<string> { "MicrosoftEdge.exe", "MicrosoftEdgeCP.exe" }
                    });
                    break;
                case BrowserApplication.EdgeChromium:
                    _selectedApplications.Add(new OpenApplication
                    {
                        Name = "Edge",
                        ProcessName = new List<string> { "msedge.exe" }
                    });
                    break;
                case BrowserApplication.Vivaldi:
                    _selectedApplications.Add(new OpenApplication
                    {
                        Name = "Vivaldi",
                        ProcessName = new List<string> { "vivaldi.exe" }
                    });
                    break;
            }
        }

        private void OnQueryCategoriesFinished(object sender, List<ResultCategory> categories)
        {
            // Unsubscribes first so a later query by other code does not re-enter this handler.
            ResultItemsService.OnQueryCategoriesFinished -= OnQueryCategoriesFinished;

            if (categories == null)
            {
                Log.Error(LogModule.CloseBrowsersDialogViewModel, "Invalid category query");
                // Returns without signaling _resetEvent, so LoadSelectedBrowsers waits out its
                // full 10-second timeout and then sees an empty list.
                return;
            }

            if (_selectedApplications == null)
            {
                _selectedApplications = new List<OpenApplication>();
            }

            // In quick scan only checked subcategories are examined. Each one adds at most one
            // browser, taking the first id in this order that matches.
            if (_scannerMode == MasterScannerMode.QuickScan)
            {
                var checkedSubcategories = categories.SelectMany(category =>
                    category.Subcategories?.Where(subcategory => subcategory.Checked));

                foreach (var subcategory in checkedSubcategories)
                {
                    if (ContainsBrowser(subcategory, "CHROME", "Chrome"))
                        AddBrowserToApplications(BrowserApplication.Chrome);
                    else if (ContainsBrowser(subcategory, "IEXPLORE", "Internet Explorer"))
                        AddBrowserToApplications(BrowserApplication.InternetExplorer);
                    else if (ContainsBrowser(subcategory, "FIREFOX", "Firefox"))
                        AddBrowserToApplications(BrowserApplication.Firefox);
                    else if (ContainsBrowser(subcategory, "OPERA", "Opera"))
                        AddBrowserToApplications(BrowserApplication.Opera);
                    else if (ContainsBrowser(subcategory, "SAFARI", "Safari"))
                        AddBrowserToApplications(BrowserApplication.Safari);
                    else if (ContainsBrowser(subcategory, "EDGE", "Edge"))
                        AddBrowserToApplications(BrowserApplication.Edge);
                    else if (ContainsBrowser(subcategory, "EDGECHROMIUM", "Edge"))
                        AddBrowserToApplications(BrowserApplication.EdgeChromium);
                    else if (ContainsBrowser(subcategory, "VIVALDI", "Vivaldi"))
                        AddBrowserToApplications(BrowserApplication.Vivaldi);
                }
            }
            else
            {
                // Force for all browsers
                bool detected = false;
                // For other modes, only the first subcategory of a category is consulted. If the
                // cache or application-junk one is checked, every browser is added. Otherwise, a
                // checked temp-files one adds only Edge: with cache unchecked and temp files
                // checked, the list is exactly [Edge].
                if (categories.Any(c => c.CategoryName.Equals("STR_CAT_CACHE") && c.Subcategories.First().Checked) 
                || categories.Any(c => c.CategoryName.Equals("STR_CAT_APPLICATION_JUNK") && c.Subcategories.First().Checked))
                {
                    foreach (BrowserApplication browserApp in Enum.GetValues(typeof(BrowserApplication)))
                    {
                        AddBrowserToApplications(browserApp);
                    }
                    detected = true;
                }
                if (categories.Any(c => c.CategoryName.Equals("STR_CAT_TEMP_FILES") && c.Subcategories.First().Checked) && !detected)
                {
                    AddBrowserToApplications(BrowserApplication.Edge);
                }
            }

            // Releases the wait in LoadSelectedBrowsers; the null check covers a handler firing
            // after HideDialog has cleared the event.
            _resetEvent?.Set();
        }

        /// <summary>
        /// Updates dialog message to show opened browsers
        /// </summary>
        /// <returns>Number of opened selected browsers</returns>
        private int UpdateMessage()
        {
            // Runs both on the caller's thread and on the polling task. Any exception is logged
            // and returns 0, the same as no open browsers.
            try
            {
                if (_selectedApplications == null)
                {
                    Log.Error(LogModule.CloseBrowsersDialogViewModel, "Selected browsers info is not available");
                    return 0;
                }

                var openedBrowsers = new List<OpenApplication>();

                foreach (var browser in _selectedApplications)
                {
                    // Stops at the first running process name, so a browser with two running
                    // processes, such as Edge, is listed once.
                    foreach (var processName in browser.ProcessName)
                    {
                        
                        var response = UtilsService.GetProcessRunning(new UtilsGetProcessRunningArgs { Name = processName });

                        if (response != null && response.Value)
                        {
                            openedBrowsers.Add(browser);
                            break;
                        }
                    }
                }

                // Update running applications from main thread
                Container.Resolve<Dispatcher>().Invoke(() =>
                {
                    // The first call creates the collection and raises change notification for it.
                    // Later calls replace its contents only when the count is above 0, so a drop
                    // to 0 leaves the last list on screen while the dialog closes.
                    if (RunningApplications == null)
                    {
                        // Create list
                        RunningApplications = new ObservableCollection<OpenApplication>(openedBrowsers);
                        //Update
                        Update("RunningApplications");
                    }
                    else
                    {
                        // Update list
                        if (openedBrowsers.Count > 0)
                        {
                            // Remove items
                            RunningApplications.Clear();

                            // Add items
                            RunningApplications.AddRange(openedBrowsers);
                        }
                    }
                });

                Log.Verbose(LogModule.CloseBrowsersDialogViewModel, $"Running applications to wait for closing: {openedBrowsers.Count}");

                // This count drives both CanShowDialog's decision and the automatic close.
                return openedBrowsers.Count;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.CloseBrowsersDialogViewModel, "Cannot update running browsers: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Close selected browser names that are active (those that have process runing)
        /// </summary>
        private void CloseSelectedBrowsers()
        {
            // Nothing can be closed before LoadSelectedBrowsers has built the list.
            if (_selectedApplications == null)
            {
                Log.Error(LogModule.CloseBrowsersDialogViewModel, "Selected browsers info is not available");
                return;
            }

            // Disables the button before closing so a second click cannot start another round.
            CanCloseApplications = false;
            CloseBrowserCommand?.UpdateCommand();

            try
            {
                // Picks each selected application with any running process and closes all of its
                // process names, not just the running ones. ToList finishes every running check
                // before the first close. For example, Edge with only MicrosoftEdgeCP.exe running
                // closes both MicrosoftEdge.exe and MicrosoftEdgeCP.exe.
                foreach (var processName in _selectedApplications
                    .Where(application => application.ProcessName.Select(p => UtilsService.GetProcessRunning(new UtilsGetProcessRunningArgs { Name = p })).Any(res => res != null && res.Value))
                    .ToList()
                    .SelectMany(application => application.ProcessName))
                {
                    UtilsService.CloseProcess(new UtilsGetProcessRunningArgs { Name = processName });
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the button stays disabled and polling still closes the
                // dialog once the browsers are gone.
                Log.Error(LogModule.CloseBrowsersDialogViewModel, "Cannot close running browsers: " + ex.Message);
            }
        }

        /// <summary>
        /// Hides the dialog
        /// </summary>
        public void HideDialog()
        {
            // Cancel and send message
            if (_cancelToken != null && !_cancelToken.IsCancellationRequested)
            {
                // Cancels first so the polling loop exits, then reports Cancel or Yes according to
                // _canceled.
                _cancelToken.Cancel();

                Messenger.Default.Send(new CloseDialogMessage
                {
                    Result = _canceled ? MessageBoxResult.Cancel : MessageBoxResult.Yes
                });
            }

            // Disposes and clears the event so a late query callback finds null and skips Set.
            _resetEvent?.Reset();
            _resetEvent?.Dispose();
            _resetEvent = null;

            // Nulling this makes the next UpdateMessage create a new collection and raise
            // notification for it.
            RunningApplications = null;
        }
        #endregion


        #region IViewModelEvents Members

        /// <summary>
        /// Triggered when the view is shown.
        /// </summary>
        public bool OnShowView()
        {
            // Enables the automatic close in UpdateBrowsersList.
            _isShown = true;
            return true;
        }

        /// <summary>
        /// Triggered when the view is hidden. 
        /// </summary>
        public void OnHideView()
        {
            // Stops the automatic close while the view is hidden.
            _isShown = false;
        }

        #endregion
    }
}
