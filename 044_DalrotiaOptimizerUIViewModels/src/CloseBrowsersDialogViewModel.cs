/*
 * Backs a dialog that asks the user to close browsers before a fix runs. CanShowDialog reads the
 * checked result subcategories from the results service, maps them to browser names and process
 * names, and checks which of those processes are running; the dialog is shown only if at least one
 * is. While the dialog is open, a background loop rechecks every 200 ms. Once no selected browser
 * is running, the loop closes the dialog on its own with result Yes. Ignore and Cancel set
 * _canceled and call HideDialog, which stops the loop, sends the CloseDialogMessage and releases
 * the wait handle. The close command only ends processes and leaves closing the dialog to the
 * loop.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Common.Messaging;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class CloseBrowsersDialogViewModel : ViewModel2
    {
        /// <summary>
        /// Starts as true so any close path that does not set it reports Cancel; CanShowDialog
        /// resets it to true for each showing.
        /// </summary>
        private bool _canceled = true;

        private CancellationTokenSource _cancelToken;
        private ManualResetEvent _resetEvent;
        private List<OpenApplication> _selectedApplications;

        /// <summary>
        /// In HideDialog, true (Cancel) maps to MessageBoxResult.Cancel and false (Ignore) maps to
        /// Yes.
        /// </summary>
        private void ProcessCommand(bool cancel)
        {
            _canceled = cancel;

            HideDialog();
        }

        public ICommand IgnoreCommand => GetCommand(() => ProcessCommand(false));

        public ICommand CancelCommand => GetCommand(() => ProcessCommand(true));

        /// <summary>
        /// Enabled by CanCloseApplications, which is set true when the dialog is shown and false
        /// once a close has started; UpdateCommand is called after each change to refresh the
        /// enabled state.
        /// </summary>
        public ICommand CloseBrowserCommand => GetCommand("CloseBrowserCommand", CloseSelectedBrowsers,
                                                          () => CanCloseApplications);

        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        [Dependency]
        public IResultItemsServiceClient ResultItemsService { get; set; }

        public bool Canceled => _canceled;

        public ObservableCollection<OpenApplication> RunningApplications { get; set; }

        public bool CanCloseApplications { get; set; }

        public object Texts => Container.Resolve<Localization>();

        /// <summary>
        /// Returns true only if at least one checked browser is found and at least one of them is
        /// running. If either count is zero, no polling task starts and the caller gets false.
        /// </summary>
        public bool CanShowDialog()
        {
            _selectedApplications = null;
            _canceled = true;
            if (LoadSelectedBrowsers() != 0 && UpdateMessage() != 0)
            {
                CanCloseApplications = true;
                CloseBrowserCommand.UpdateCommand();

                // A new token for each showing; HideDialog cancels it, which also wakes the wait
                // below early.
                _cancelToken = new CancellationTokenSource();

                var descriptor = MethodInfo.GetCurrentMethod().Name;
                var action = new Action(() =>
                {
                    while (!_cancelToken.IsCancellationRequested)
                    {
                        // Waits 200 ms, or less if cancellation arrives, then rechecks the running
                        // browsers unless cancellation came in the meantime.
                        _cancelToken.Token.WaitHandle.WaitOne(200);
                        if (!_cancelToken.IsCancellationRequested)
                        {
                            UpdateBrowsersList();
                        }
                    }
                });

                TaskFactory.Start(descriptor, action, _cancelToken.Token);

                return true;
            }

            return false;
        }

        private void UpdateBrowsersList()
        {
            // No checked browser is running any more, so the dialog closes itself as if Ignore
            // were pressed, with result Yes.
            if (UpdateMessage() == 0)
            {
                _canceled = false;
                HideDialog();
            }
        }

        /// <summary>
        /// Subscribes before querying so the finished event cannot be missed, then blocks up to 10
        /// seconds for the handler to signal. On timeout it returns whatever the list holds, which
        /// may be 0.
        /// </summary>
        private int LoadSelectedBrowsers()
        {
            ResultItemsService.OnQueryCategoriesFinished += OnQueryCategoriesFinished;

            _resetEvent = new ManualResetEvent(false);
            _selectedApplications = new List<OpenApplication>();

            ResultItemsService.QueryCategories(new QueryCategoriesArgs
            {
                Mode = MasterScannerMode.FixItNow
            });

            _resetEvent.WaitOne(10000);
            return _selectedApplications.Count;
        }

        private void OnQueryCategoriesFinished(object sender, List<ResultCategory> categories)
        {
            ResultItemsService.OnQueryCategoriesFinished -= OnQueryCategoriesFinished;
            // Only subcategories marked Checked are considered, across all categories.
            var selectedSubcategories = categories.SelectMany(category =>
                                                                  category.Subcategories.Where(
                                                                      subcategory => subcategory.Checked));

            foreach (var subcategory in selectedSubcategories)
            {
                // Matching is a case-sensitive substring test on the subcategory name, and each
                // browser is added at most once. The continue after an add skips the remaining
                // tests, but if the browser is already present, the name is still tested against
                // the later browsers. For example, a name containing both CHROME and EDGE adds
                // only Chrome the first time, but adds Edge if Chrome is already listed.
                if (subcategory.Subcategory.Contains("CHROME"))
                {
                    if (_selectedApplications.All(a => a.Name != "Chrome"))
                    {
                        _selectedApplications.Add(new OpenApplication {Name = "Chrome", ProcessName = new List<string> {"chrome.exe"}});
                        continue;
                    }
                }
                if (subcategory.Subcategory.Contains("IEXPLORE"))
                {
                    if (_selectedApplications.All(a => a.Name != "Internet Explorer"))
                    {
                        _selectedApplications.Add(new OpenApplication {Name = "Internet Explorer", ProcessName = new List<string> {"iexplore.exe"}});
                        continue;
                    }
                }
                if (subcategory.Subcategory.Contains("FIREFOX"))
                {
                    if (_selectedApplications.All(a => a.Name != "Firefox"))
                    {
                        _selectedApplications.Add(new OpenApplication {Name = "Firefox", ProcessName = new List<string> {"firefox.exe"}});
                        continue;
                    }
                }
                if (subcategory.Subcategory.Contains("OPERA"))
                {
                    if (_selectedApplications.All(a => a.Name != "Opera"))
                    {
                        _selectedApplications.Add(new OpenApplication {Name = "Opera", ProcessName = new List<string> {"opera.exe"}});
                        continue;
                    }
                }
                if (subcategory.Subcategory.Contains("SAFARI"))
                {
                    if (_selectedApplications.All(a => a.Name != "Safari"))
                    {
                        _selectedApplications.Add(new OpenApplication {Name = "Safari", ProcessName = new List<string> {"safari.exe"}});
                        continue;
                    }
                }
                if (subcategory.Subcategory.Contains("EDGE"))
                {
                    if (_selectedApplications.All(a => a.Name != "Edge"))
                    {
                        // Edge is the only entry with two process names; it counts as running if
                        // either process is.
                        _selectedApplications.Add(new OpenApplication{Name = "Edge", ProcessName = new List<string> {"MicrosoftEdge.exe", "MicrosoftEdgeCP.exe"}});
                        continue;
                    }
                }
                if (subcategory.Subcategory.Contains("VIVALDI"))
                {
                    if (_selectedApplications.All(a => a.Name != "Vivaldi"))
                    {
                        _selectedApplications.Add(new OpenApplication { Name = "Vivaldi", ProcessName = new List<string> { "vivaldi.exe" } });
                    }
                }
            }

            // Releases the wait in LoadSelectedBrowsers.
            _resetEvent.Set();
        }

        /// <summary>
        /// Returns how many selected browsers have at least one running process and publishes them
        /// to RunningApplications on the UI thread. Any exception is logged and counts as 0, which
        /// leads the polling loop to close the dialog.
        /// </summary>
        private int UpdateMessage()
        {
            try
            {
                if (_selectedApplications == null)
                {
                    Log.Error(LogModule.OptimizerUIModule, "Selected browsers info is not available");
                    return 0;
                }

                var list = new List<OpenApplication>();

                foreach (var application in _selectedApplications)
                {
                    foreach (var p in application.ProcessName)
                    {
                        var processRunning = UtilsService.GetProcessRunning(new UtilsGetProcessRunningArgs
                        {
                            Name = p
                        });

                        if (processRunning != null && processRunning.Value)
                        {
                            list.Add(application);
                            // Stops at the first running process so each application is listed
                            // once; for example, Edge with both processes running still adds one
                            // entry.
                            break;
                        }
                    }
                }

                // The collection is bound to the view, so it is changed through the dispatcher
                // resolved from the container; Invoke blocks until the change has run.
                Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() =>
                {
                    if (RunningApplications == null)
                    {
                        // A new collection is created after HideDialog has cleared it, so the
                        // change is announced with Update.
                        RunningApplications = new ObservableCollection<OpenApplication>(list);
                        Update("RunningApplications");
                    }
                    else
                    {
                        if (RunningApplications.Count > 0)
                        {
                            RunningApplications.Clear();
                            RunningApplications.AddRange(list);
                        }
                    }
                });

                return list.Count;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.OptimizerUIModule, "Cannot update running browsers: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Re-checks which selected browsers are running and asks the utility service to close
        /// every process name of each one, including names of that application that were not found
        /// running. It does not close the dialog; the polling loop does that once no selected
        /// process is running.
        /// </summary>
        private void CloseSelectedBrowsers()
        {
            if (_selectedApplications == null)
            {
                Log.Error(LogModule.OptimizerUIModule, "Selected browsers info is not available");
                return;
            }

            CanCloseApplications = false;
            CloseBrowserCommand.UpdateCommand();

            try
            {
                var runningApplications =
                    _selectedApplications.Where(application => application.ProcessName.Select(
                        p => UtilsService.GetProcessRunning(
                            new UtilsGetProcessRunningArgs
                            {
                                Name = p
                            })).Any(res => res != null && res.Value)).ToList();

                foreach (var processName in runningApplications.SelectMany(a => a.ProcessName))
                {
                    UtilsService.CloseProcess(new UtilsGetProcessRunningArgs
                    {
                        Name = processName
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.OptimizerUIModule, "Cannot close running browsers: " + ex.Message);
            }
        }

        /// <summary>
        /// Public, and reached from the Ignore and Cancel commands and from the polling loop. The
        /// token check makes the cancel and the CloseDialogMessage happen only once per showing.
        /// </summary>
        public void HideDialog()
        {
            if (_cancelToken != null && !_cancelToken.IsCancellationRequested)
            {
                _cancelToken.Cancel();
                Messenger.Default.Send(new CloseDialogMessage
                {
                    Result = _canceled ? MessageBoxResult.Cancel : MessageBoxResult.Yes
                });
            }

            // Disposes the wait handle once; a second call finds it already taken and skips this.
            var resetEvent = Interlocked.Exchange(ref _resetEvent, null);
            if (resetEvent != null)
            {
                resetEvent.Reset();
                resetEvent.Dispose();
            }

            // Clearing the collection makes the next UpdateMessage build and announce a new one.
            RunningApplications = null;
        }

    }
}
