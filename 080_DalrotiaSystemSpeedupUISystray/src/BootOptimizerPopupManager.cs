#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;
using Microsoft.Win32;

#endregion

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    /// <summary>
    ///     The BootTimeDialogManager is used to start a watcher on the systemready.t file in the session directory
    ///     and provides support to show the boot time dialog. The watcher is stopping after the boot time
    ///     dialog is shown, to provide support for manually start the boot dialog from the Boot Optimizer Page
    /// </summary>
    public class BootOptimizerPopupManager
    {
        /// <summary>
        ///     Registry key that identifies the list used by boot optimizer
        /// </summary>
        private readonly string _bootOptimizerRegKey = GlobalDefinitions.SpeedupRegKey + @"\BootOptimizer";

        /// <summary>
        ///     Registry value name containing time interval used to check for new entries (seconds). This value is not exposed to
        ///     UI
        /// </summary>
        private const string StartupGuardCheckPeriodRegValue = "StartupGuardCheckPeriod";

        /// <summary>
        ///     Registry value name controlling if startup entry warning dialog should be shown
        /// </summary>
        private const string StartupGuardNotificationsRegValue = "StartupGuardNotifications";

        /// <summary>
        ///     Registry value name controlling if boot time dialog should be shown at startup
        /// </summary>
        private const string ShowBootTimeRegValue = "ShowBootTime";

        /// <summary>
        /// Check period in seconds used when the registry value is missing or unreadable;
        /// GetStartupGuardCheckPeriod multiplies it by 1000, so 120 becomes 120000 ms.
        /// </summary>
        private const int DefaultStartupGuardCheckPeriod = 120; // Seconds

        private BootOptimizerPopup _bootOptimizerPopup;

        private IUnityContainer _container;

        private Dalrotia.SystemSpeedup.Core.Common.Library.RegistryKeyWatcher _settingWatcher;

        /// <summary>
        ///     Used to detect if the systemready.t file has been created
        /// </summary>
        private AppStartWatcher _bootTimeWatcher;

        private System.Windows.Threading.Dispatcher _mainDispatcher;

        private string _watchFileFullPath;

        private List<StartupGuardItem> _startupGuardChanges;
        private CancellationTokenSource _startupGuardTokenSource;

        public BootOptimizerPopupManager(IUnityContainer unity)
        {
            _container = unity;
            // Captured on the constructing thread so that ShowDialog can marshal popup creation
            // onto it, because the file watcher callback and the startup guard loop call
            // ShowDialog from other threads.
            _mainDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            _watchFileFullPath = Path.Combine(UserModeHelper.FullSessionDir, "systemready.t");

            // Watches value changes under the boot optimizer key, so toggling
            // StartupGuardNotifications starts or stops the guard loop without restarting the
            // tray.
            _settingWatcher = new Dalrotia.SystemSpeedup.Core.Common.Library.RegistryKeyWatcher(_bootOptimizerRegKey, Core.Common.Library.RegChangeNotifyFilter.Value);
            _settingWatcher.RegChanged += this.SettingWatcherOnRegChanged;
            _settingWatcher.Start();

            // Missing setting counts as enabled, so the guard runs by default.
            if (ShowStartupGuardNotifications())
            {
                EnableStartupGuard();
            }

            // Check if systemready.t file exist
            if (File.Exists(_watchFileFullPath))
            {
                // The marker is consumed here so the boot time popup appears once per creation of
                // the file, not on every tray start.
                File.Delete(_watchFileFullPath);

                if (!ShowBootTimeOnStartup())
                {
                    return;
                }

                this.ShowDialog(BootOptimizerPopupType.BootTime, true);
            }
            else
            {
                // Below major version 6 no watcher is created, so boot time is only shown when the
                // marker already exists at construction.
                if (Environment.OSVersion.Version.Major < 6)
                {
                    return;
                }

                // The watcher stays active until the marker appears; OnBootTimeFound stops it.
                _bootTimeWatcher = new AppStartWatcher("systemready.t", this.OnBootTimeFound);
            }
        }

        /// <summary>
        ///     When destroyed this will stop all file watchers
        /// </summary>
        public void Stop()
        {
            // Errors are logged and swallowed so shutdown continues.
            try
            {
                if (_bootTimeWatcher != null)
                {
                    _bootTimeWatcher.Stop();
                }
                if (_startupGuardTokenSource != null)
                {
                    _startupGuardTokenSource.Cancel();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI,
                          "Error on Stop BootTimeDialogManager, " + ex.Message);
            }
        }

        /// <summary>
        ///     Will show the boot time dialog
        /// </summary>
        /// <param name="popupType">Type popup</param>
        /// <param name="autoClose">true- close autometically after some delay. false- manual close</param>
        public void ShowDialog(BootOptimizerPopupType popupType, bool autoClose = false)
        {
            // Invoke is synchronous, so the calling thread waits until the popup is created and
            // shown on the main dispatcher.
            _mainDispatcher.Invoke((Action)(
                () =>
                    {
                        try
                        {
                            // Only one popup exists at a time; a previous one is closed before the
                            // new type is built.
                            if (_bootOptimizerPopup != null)
                            {
                                _bootOptimizerPopup.Close();
                            }

                            switch (popupType)
                            {
                                case BootOptimizerPopupType.BootTime:
                                    CreateBootTimeWindow();
                                    break;
                                case BootOptimizerPopupType.StartupGuard:
                                    CreateStartupGuardWindow();
                                    break;
                            }

                            // The create methods log and swallow their errors, leaving the field
                            // null, so nothing is shown in that case.
                            if (_bootOptimizerPopup != null)
                            {
                                _bootOptimizerPopup.AutoClose = autoClose;
                                _bootOptimizerPopup.AnimatedShow();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(LogModule.UI, "Error on ShowDialog, " + ex.Message);
                        }
                    }));
        }


        /// <summary>
        ///     Will create and show the boot time dialog
        /// </summary>
        private void CreateBootTimeWindow()
        {
            try
            {
                // Registered as named singletons with a fresh lifetime manager on every call, so
                // each Resolve gets an instance built for the popup type passed to
                // InjectionConstructor.
                _container.RegisterType<object, BootTimeWindowViewModel>(typeof (BootTimeWindowViewModel).Name,
                                                                         new ContainerControlledLifetimeManager());

                _container.RegisterType<IShow, BootOptimizerPopup>(PopupDialogType.SystemBootTime.ToString(),
                    new ContainerControlledLifetimeManager(), new InjectionConstructor(BootOptimizerPopupType.BootTimeWindow));

                // in this case we will get the BootTimeView instance, since each time we will need it is a singleton
                _bootOptimizerPopup = _container.Resolve<BootOptimizerPopup>(PopupDialogType.SystemBootTime.ToString());
                _bootOptimizerPopup.Container = _container;
                // Clearing the field lets the startup guard loop show its popup again once this
                // one closes.
                _bootOptimizerPopup.Closed += (sender, args) => { _bootOptimizerPopup = null; };

                uint bootTime = GetLastBootTime();

                // Zero means no boot history was returned; the view model then keeps its own
                // value.
                if (bootTime != 0)
                {
                    _container.Resolve<BootTimeWindowViewModel>(typeof (BootTimeWindowViewModel).Name).CurrentTime = bootTime;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI, "Can't create BootTimeWindow, " + ex.Message);
            }
        }

        /// <summary>
        ///     will be called when the systemready.t is created
        ///     Will show the boot dialog if is allowed by settings and then stop and destroy the watcher
        /// </summary>
        private void OnBootTimeFound(object sender, FileSystemEventArgs args)
        {
            try
            {
                _bootTimeWatcher.Stop();

                File.Delete(_watchFileFullPath);

                if (!ShowBootTimeOnStartup())
                {
                    return;
                }

                this.ShowDialog(BootOptimizerPopupType.BootTime, true);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI, "Failed to show boot time, " + ex.Message);
            }
        }

        /// <summary>
        ///     Reads the setting controlling if the boot time dialog is shown at startup
        /// </summary>
        /// <returns>true if the boot time dialog should be shown</returns>
        private bool ShowBootTimeOnStartup()
        {
            try
            {
                // A missing value returns the null default and is treated as enabled.
                object val = Registry.GetValue(_bootOptimizerRegKey, ShowBootTimeRegValue, null);

                if (val == null)
                {
                    return true;
                }

                // Only 1 enables; any other number disables, and a value that cannot be converted
                // throws and also disables.
                return Convert.ToUInt32(val) == 1;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI, "Can't read setting ShowBootTime, " + ex.Message);
                return false;
            }
        }

        private uint GetLastBootTime()
        {
            // Only the latest boot entry is requested, and it is the one displayed.
            var resp = _container.Resolve<ServiceCommunicator>().GetBootHistory(1);

            if (resp.HistoryVals.Count > 0)
            {
                return resp.HistoryVals[0];
            }

            return 0;
        }

        private void CreateStartupGuardWindow()
        {
            try
            {
                _container.RegisterType<object, StartupGuardWindowViewModel>(typeof (StartupGuardWindowViewModel).Name,
                                                                             new ContainerControlledLifetimeManager());

                _container.RegisterType<IShow, BootOptimizerPopup>(PopupDialogType.StartupGuard.ToString(),
                    new ContainerControlledLifetimeManager(),
                    new InjectionConstructor(BootOptimizerPopupType.StartupGuardWindow));

                // in this case we will get the BootTimeView instance, since each time we will need it is a singleton
                _bootOptimizerPopup = _container.Resolve<BootOptimizerPopup>(PopupDialogType.StartupGuard.ToString());
                _bootOptimizerPopup.Container = _container;
                _bootOptimizerPopup.Closed += (sender, args) =>
                {
                    var viewModel2 =
                        _container.Resolve<StartupGuardWindowViewModel>(typeof (StartupGuardWindowViewModel).Name);
                    // The snapshot is updated only when the user acted on the popup; an auto
                    // closed popup leaves the changes pending so they are reported again on a
                    // later check.
                    if (viewModel2.ActionButtonIsPressed || viewModel2.CloseButtonIsPressed)
                    {
                        // Update snapshot values after the changes were investigated by the user or the popup was closed by pressing the x button
                        var sg = _container.Resolve<IStartupGuardService>();
                        sg.RememberCurrentState(new StartupGuardRememberCurrentStateArgs
                        {
                            SessionId = Process.GetCurrentProcess().SessionId,
                            UpdateChangesOnly = true,
                        });
                    }

                    if (viewModel2.ActionButtonIsPressed)
                    {
                        // Opens the main application on the new entries view.
                        ProcessLauncher.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", "-BootOptimizerNewEntries");
                    }

                    // add some delay to avoid popup showed again due to change of settings
                    TaskFactory.Start("DelayNextStartupGuardPopup", () =>
                        {
                            // For 2000 ms the field still points at the closed popup, so the guard
                            // loop treats a popup as shown and skips showing another one, which
                            // could otherwise be triggered by the settings change just made.
                            Thread.Sleep(2000);
                            _bootOptimizerPopup = null;
                        });
                };

                // The changes were stored by the guard loop just before ShowDialog was called.
                _container.Resolve<StartupGuardWindowViewModel>(typeof (StartupGuardWindowViewModel).Name)
                          .SetChanges(Utils.ToBootWatchItems(_startupGuardChanges), true);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI, "Can't create BootTimeWindow, " + ex.Message);
            }
        }

        private bool ShowStartupGuardNotifications()
        {
            try
            {
                object val = Registry.GetValue(_bootOptimizerRegKey, StartupGuardNotificationsRegValue, null);

                if (val == null)
                {
                    return true;
                }

                // Same rule as ShowBootTimeOnStartup: only 1 enables, and a read failure disables.
                return Convert.ToUInt32(val) == 1; //Show dialog
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI, "Can't read setting ShowBootTime, " + ex.Message);
                return false;
            }
        }

        private int GetStartupGuardCheckPeriod()
        {
            try
            {
                object val = Registry.GetValue(_bootOptimizerRegKey, StartupGuardCheckPeriodRegValue, null);

                if (val == null)
                {
                    return DefaultStartupGuardCheckPeriod * 1000;
                }

                int intVal = Convert.ToInt32(val);

                // Periods below 5 seconds, including zero and negatives, are raised to 5, e.g. 2
                // becomes 5000 ms.
                if(intVal < 5)
                {
                    intVal = 5;
                }

                return intVal * 1000; // Convert seconds to miliseconds
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI, "Can't read setting StartupGuardCheckPeriod, " + ex.Message);
                // Conversion failures fall back to the default period.
                return DefaultStartupGuardCheckPeriod * 1000;
            }
        }

        private void SettingWatcherOnRegChanged(object sender, EventArgs eventArgs)
        {
            // Called on every value change under the key; both branches return early when already
            // in the requested state.
            if (ShowStartupGuardNotifications())
            {
                EnableStartupGuard();
            }
            else
            {
                DisableStartupGuard();
            }
        }

        private void EnableStartupGuard()
        {
            // A non-null source means the loop is running; a second loop is never started.
            if (_startupGuardTokenSource != null)
            {
                // already enabled
                return;
            }

            var unity = _container;
            // If previous startup controller process killed abruptly, do not show warning,
            // but remember current state so next time there is no false warning.
            var sg = unity.Resolve<IStartupGuardService>();

            // Taking a baseline before the loop starts means entries added while the guard was not
            // running are not reported as new.
            sg.RememberCurrentState(new StartupGuardRememberCurrentStateArgs
            {
                SessionId = Process.GetCurrentProcess().SessionId
            });

            _startupGuardTokenSource = new CancellationTokenSource();
            var sessionId = Process.GetCurrentProcess().SessionId;
            // The period is read once per enable; a changed registry value takes effect only after
            // the guard is disabled and enabled again.
            int checkPeriod = GetStartupGuardCheckPeriod();

            // run the backgorund thread
            TaskFactory.Start("StartupGuard", () =>
            {
                while (true)
                {
                    // WaitOne returns true when the source is cancelled, so the loop ends within
                    // the wait instead of after a full period.
                    bool cancel = _startupGuardTokenSource.Token.WaitHandle.WaitOne(checkPeriod); // Wait the check period
                    if (cancel)
                    {
                        break;
                    }

                    // won't check if speedup ui opened
                    if (GlobalFunctions.FindWindowByClassAndTitleErrorHandled("Dalrotia.SystemSpeedup.UI.Application.exe", Localization.QuaneTo) > 0)
                    {
                        // No check runs while the main window is open; changes found later are
                        // still reported, since the snapshot is not updated here.
                        continue;
                    }

                    var resp = sg.GetChanges(new StartupGuardGetChangesArgs {SessionId = sessionId});
                    sg.Disconnect();

                    if (resp.Items.Count <= 0)
                    {
                        continue;
                    }

                    // only one popup in the same time
                    if (_bootOptimizerPopup == null)
                    {
                        _startupGuardChanges = resp.Items;
                        this.ShowDialog(BootOptimizerPopupType.StartupGuard, true);
                    }
                }
            }, _startupGuardTokenSource.Token);
        }


        private void DisableStartupGuard()
        {
            if (_startupGuardTokenSource == null)
            {
                // already disabled
                return;
            }

            // Setting the field to null lets a later EnableStartupGuard create a new source and
            // loop.
            _startupGuardTokenSource.Cancel();
            _startupGuardTokenSource = null;
        }
    }
}
