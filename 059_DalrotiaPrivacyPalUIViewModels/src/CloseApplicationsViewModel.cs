/*
 * Lists the applications that the selected scanners need closed and keeps that list current while
 * the close dialog is open. Init asks the app-info service for candidate applications, checks each
 * process through the utils service and fills Apps on the UI thread with only the running ones,
 * returning their count. While the view is shown, a background loop rechecks every second, prunes
 * stopped processes and emptied applications, and closes the dialog with OK once none remain;
 * OnHideView stops that loop through the cancellation token. CloseAppsCommand asks the utils
 * service to close each process that is still running. _appsLock keeps the command, Init's
 * additions and the pruning from working on Apps at the same time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.UI.Common;
using Microsoft.Practices.Unity;
using MessageBoxResult = Dalrotia.PrivacyPal.UI.Common.MessageBoxResult;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class CloseApplicationsViewModel : ViewModel2, IViewModelEvents
    {
        private readonly object _appsLock = new object();

        /// <summary>
        /// Created each time the view is shown. OnHideView cancels, disposes and clears it, so
        /// OnHideView expects OnShowView to have run first.
        /// </summary>
        private CancellationTokenSource _cancelToken;

        private bool _closeAppsCanExecute;
        private ObservableCollection<App> _apps;

        public CloseApplicationsViewModel() { }

        [Dependency]
        public IDigitalTracesAppsInfoServiceClient AppInfoService { get;set;  }

        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        /// <summary>
        /// The setter makes the command re-evaluate CanExecute, so setting it to false after one
        /// run disables the button.
        /// </summary>
        public bool CloseAppsCanExecute
        {
            get => _closeAppsCanExecute;
            set
            {
                _closeAppsCanExecute = value;
                UpdateCommand("CloseAppsCommand");
            }
        }

        public ObservableCollection<App> Apps
        {
            get => _apps;
            set
            {
                _apps = value;
                Update("Apps");
            }
        }

        /// <summary>
        /// Processes holds the running subset that Init found, and UpdateRunningProcesses prunes it
        /// in place.
        /// </summary>
        public class App
        {
            public string Name { get; set; }
            public List<string> Processes { get; set; }
        }

        /// <summary>
        /// Each process is checked again right before it is closed, so one that stopped meanwhile
        /// is skipped; the command disables itself after a single run.
        /// </summary>
        public ICommand CloseAppsCommand
        {
            get
            {
                return GetCommand("CloseAppsCommand",
                                  () =>
                                      {
                                          lock (_appsLock)
                                          {
                                              foreach (App app in Apps)
                                              {
                                                  foreach (
                                                      string process in
                                                          app.Processes.Where(AppIsRunning))
                                                  {
                                                      UtilsService.CloseProcess(
                                                          new UtilsGetProcessRunningArgs
                                                              {Name = process});
                                                  }
                                              }
                                          }
                                          CloseAppsCanExecute = false;
                                      },
                                  () => CloseAppsCanExecute);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand",
                                  () =>
                                  {
                                      Messenger.Default.Send(
                                          new CloseDialogMessage {Result = MessageBoxResult.Cancel});
                                  });
            }
        }

        #region IViewModelEvents

        public void OnHideView()
        {
            _cancelToken.Cancel();
            _cancelToken.Dispose();
            _cancelToken = null;
        }

        /// <summary>
        /// Enables the close command and starts the polling loop with the new token; the token is
        /// also passed to the task start.
        /// </summary>
        public bool OnShowView()
        {
            _cancelToken = new CancellationTokenSource();
            CloseAppsCanExecute = true;
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                        {
                            try
                            {
                                while (_cancelToken != null && !_cancelToken.IsCancellationRequested)
                                {
                                    // Waiting on the token's handle instead of sleeping lets a
                                    // cancel from OnHideView wake the loop at once; the check
                                    // after it skips the poll in that case.
                                    _cancelToken.Token.WaitHandle.WaitOne(1000);
                                    if (_cancelToken.IsCancellationRequested)
                                    {
                                        break;
                                    }
                                    int count = UpdateRunningProcesses();
                                    if (count == 0)
                                    {
                                        // Cancelling its own token ends the loop once the dialog
                                        // has been told to close with OK.
                                        _cancelToken.Cancel();
                                        Messenger.Default.Send(
                                            new CloseDialogMessage {Result = MessageBoxResult.OK});
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Any exception ends the polling loop and is only logged.
                                Log.Verbose(LogModule.Default, "Failed to update running processes: "+e.Message);
                            }
                        }, _cancelToken.Token, null);
            return true;
        }

        #endregion

        /// <summary>
        /// Precondition: AppInfoService and UtilsService are injected. Each call replaces the whole
        /// list, so earlier results are dropped.
        /// </summary>
        public int Init(List<MasterScannerScanner> selectedScanners)
        {
            Log.Verbose(LogModule.Default, "Getting running applications...");
            var response = AppInfoService.GetApplications(new SelectedScannerArgs {Scanners = selectedScanners});
            if (response == null || response.Apps == null)
            {
                // -1 tells the caller that the service gave no list, which is different from 0
                // running applications.
                return -1;
            }
            Log.Verbose(LogModule.Default, "Getting running applications: "+ response.Apps.Count);
            // Created on the UI thread because the view binds to Apps; Invoke waits, so the
            // additions below go into this new collection.
            Application.Current.Dispatcher.Invoke(() => Apps = new ObservableCollection<App>());
            foreach (var app in response.Apps)
            {
                var runningProcesses = new List<string>();
                var isRunning = false;
                foreach (var process in app.Processes)
                {
                    if (AppIsRunning(process))
                    {
                        Log.Verbose(LogModule.Default, $"Process {app.Name} of application {process} is running");
                        runningProcesses.Add(process);
                        isRunning = true;
                    }
                }
                if (isRunning)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        lock (_appsLock)
                        {
                            Apps.Add(new App
                            {
                                Name = Utilities.LocalizationHelper.TextFromId(app.Name.ToUpper()),
                                Processes = runningProcesses
                            });
                        }
                    });
                }
            }
            Log.Verbose(LogModule.Default, "Found running applications: " + Apps.Count);
            // Read after every synchronous add has completed, so the count includes all the
            // running applications found above.
            return Apps.Count;
        }

        /// <summary>
        /// Two-step check: GetProcessRunning starts the query, then the status is polled every 100
        /// ms while it reports IN_PROGRESS. Any answer but OK to the first call counts as not
        /// running.
        /// </summary>
        private bool AppIsRunning(string process)
        {
            Log.Verbose(LogModule.Default, "Checking if process is running: "+ process);
            var response = UtilsService.GetProcessRunning(new UtilsGetProcessRunningArgs { Name = process });
            if (response.Response == EResponse.OK)
            {
                var resp = UtilsService.GetProcessRunningStatus();
                while (resp.Response == EResponse.IN_PROGRESS)
                {
                    Thread.Sleep(100);
                    resp = UtilsService.GetProcessRunningStatus();
                }
                Log.Verbose(LogModule.Default, $"Orocess {process} is running: {resp.Value}");
                return resp.Value;
            }
            return false;
        }

        /// <summary>
        /// Walks both lists from the end, so a RemoveAt never shifts an entry that has not been
        /// visited yet. For example, with processes [a, b] where only a has stopped, b is checked
        /// first and a is then removed, leaving [b].
        /// </summary>
        private int UpdateRunningProcesses()
        {
            lock (_appsLock)
            {
                for (var i = Apps.Count - 1; i >= 0; --i)
                {
                    // The lock is released during a UI-thread removal, so Apps can shrink
                    // meanwhile; indices past the end are skipped instead of throwing.
                    if (i >= Apps.Count || i < 0)
                        continue;

                    var hasProcess = false;
                    for (var j = Apps[i].Processes.Count - 1; j >= 0; --j)
                    {
                        if (j >= Apps[i].Processes.Count || j < 0)
                            continue;
                        if (AppIsRunning(Apps[i].Processes[j]))
                        {
                            hasProcess = true;
                        }
                        else
                        {
                            Apps[i].Processes.RemoveAt(j);
                        }
                    }
                    if (!hasProcess)
                    {
                        var index = i;
                        // The removal runs on the UI thread because the view is bound to Apps;
                        // Invoke waits for it, so the count returned below already reflects it.
                        // The lock is released while waiting so the UI thread can take it meanwhile.
                        Monitor.Exit(_appsLock);
                        try
                        {
                            Container.Resolve<Dispatcher>().Invoke(() =>
                            {
                                Apps.RemoveAt(index);
                            });
                        }
                        finally
                        {
                            Monitor.Enter(_appsLock);
                        }
                    }
                }
                return Apps.Count;
            }
        }
    }
}
