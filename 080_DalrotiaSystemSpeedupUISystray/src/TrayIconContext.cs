/*
 * Owns the tray icon and its message loop. The constructor builds the icon, a hidden window whose
 * exit message ends the loop, and the popup, notification, update and license helpers, all fed
 * from the Unity container. Initialize must then be called: it connects to the service, builds the
 * menu, starts the helpers and launches background tasks. ExitThreadCore undoes this: it cancels
 * both token sources, stops the helpers and disconnects. Settings are read and written through the
 * ServiceCommunicator by way of the Utils wrappers, and the context menu is rebuilt on every
 * opening so it reflects current language and license state.
 */
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Microsoft.Practices.Unity;
using ServiceUtils = Dalrotia.SystemSpeedup.UI.Systray.Utils;


namespace Dalrotia.SystemSpeedup.UI.Systray
{
   public class TrayIconContext : ApplicationContext
   {
      #region Data

      /// <summary>
      /// Parent of the NotifyIcon; disposing it in Dispose removes the icon.
      /// </summary>
      private System.ComponentModel.Container _components;

      private NotifyIcon _notifyIcon;

      private readonly IUnityContainer _container;

      /// <summary>
      /// Cancelled in ExitThreadCore; the migration task waits on its WaitHandle, so cancellation
      /// wakes it at once.
      /// </summary>
      private readonly CancellationTokenSource _migrateBootOptimizerCancellationToken = new CancellationTokenSource();

      /// <summary>
      /// Cancelled in ExitThreadCore to end the 500 ms polling loop started by ConnectToService.
      /// </summary>
      private readonly CancellationTokenSource _connectionThreadCancellationToken = new CancellationTokenSource();

      private readonly LicenseWatcher _licenseWatcher;

      private readonly CustomWindow _customWindow;

      private readonly PopupDispatcher _popupDispatcher;

      // The balloon notifications and the automatic product update.
      private readonly NotificationFetcher _notificationFetcher;

      private readonly ProductUpdater _productUpdater;

      #endregion

      public TrayIconContext(IUnityContainer unity)
      {
         _container = unity;

         // Must run before NotificationFetcher is constructed, because that helper receives
         // _notifyIcon.
         InitializeContext();

         // create custom windows to work with WM_ENDSESSION
         _customWindow = new CustomWindow("Dalrotia.SystemSpeedup.UI.Systray", "Dalrotia.SystemSpeedup.UI.Systray");
         // Calls ExitThreadCore directly, so the same shutdown sequence runs as for the Exit menu
         // item.
         _customWindow.ExitMessage += delegate(object sender, EventArgs args) { ExitThreadCore(); };

         _popupDispatcher = new PopupDispatcher(unity);
         _notificationFetcher = new NotificationFetcher(_notifyIcon, unity.Resolve<INotificationService>());
         _productUpdater = new ProductUpdater(unity);

         _licenseWatcher = new LicenseWatcher(unity);
         // Every license-change event shows the LicenseExpired dialog.
         _licenseWatcher.LicenseNotification += delegate
         {
            // show license notification popup everytime when license information is changed
            _popupDispatcher.ShowDialog(PopupDialogType.LicenseExpired, true, false);
         };
      }

      public void Initialize()
      {
         try
         {
            Log.Verbose(LogModule.SpeedupTray, "Connecting to service");
            // Runs first so the service is reachable for the menu, user session and watcher steps
            // that follow.
            ConnectToService();

            Log.Verbose(LogModule.SpeedupTray, "Init tray icon");
            Utils.SetupLanguage();
            BuildContextMenuItems();

            CreateUserSession();

            Log.Verbose(LogModule.SpeedupTray, "Starting watchers");
            _popupDispatcher.Start();
            _licenseWatcher.Start();
            _notificationFetcher.Start();
            // No built proxy serves the older product update contract (IProductUpdateService) yet.
            if (_container.IsRegistered<IProductUpdateService>())
            {
               _productUpdater.Start();
            }

            Log.Verbose(LogModule.SpeedupTray, "Starting background tasks");
            MigrateBootOptimizer();

            CheckTrialToFreeUpdate();
         }
         catch (Exception e)
         {
            Log.Error(LogModule.SpeedupTray, "Unknown initialize error: " + e.Message);
            // Any failure here ends the message loop through ExitThread, which runs
            // ExitThreadCore.
            ExitThread();
         }
      }

      #region Boot optimizer

      #region Update from license service

      private void CheckTrialToFreeUpdate()
      {
         // 0 means nothing is pending; the int overload parses the stored string with
         // Convert.ToInt32.
         var trial2Free = ServiceUtils.ReadSetting(_container, SettingsSections.General, "Trial2Free", 0);
         if (trial2Free > 0)
         {
            try
            {
               var license = _container.Resolve<ServiceCommunicator>().GetLicense();
               // if license is not initialized or there is network connection error, check later
               if (license.Response == EResponse.LicenseNotInitialized ||
                   license.Response == EResponse.NetworkConnectionError)
               {
                  // Returns without clearing the flag, so the check runs again on the next start.
                  return;
               }

               // The flag is cleared before acting, so the dialog or UI launch happens at most
               // once per flag, even if the next step throws.
               Utils.WriteRegistryValue(_container, SettingsSections.General, "Trial2Free", "0");

               // do the trial2free update now
               if (license.Product == LicenseProduct.Free)
               {
                  // show message window, and start product after the user closed message window
                  TrialToFreeManager manager = new TrialToFreeManager(_container);
                  // A free license shows the dialog whatever the flag value; a non-free license
                  // launches the UI only when the flag is 2, and any other value does nothing
                  // more.
                  manager.ShowDialog();
               }
               else if (trial2Free == 2)
               {
                  // trial2free 2 = update to free without stopping, open speedup ui
                  ProcessLauncher.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", Utils.AppStartPageToParam(AppStartPage.Default));
               }
            }
            catch (Exception e)
            {
               Log.Error(LogModule.Other, "Trial2Free check failed, error = " + e.Message);
            }
         }
      }

      #endregion

      #endregion

      protected override void ExitThreadCore()
      {
         try
         {
            Log.Verbose(LogModule.SpeedupTray, "Stopping threads");
            // Background loops are cancelled first so the connection loop cannot reconnect while
            // the service is being disconnected below.
            _migrateBootOptimizerCancellationToken.Cancel(false);
            _connectionThreadCancellationToken.Cancel(false);

            Log.Verbose(LogModule.SpeedupTray, "Stopping watchers");
            _licenseWatcher.Stop();
            _notificationFetcher.Stop();
            _productUpdater.Stop();

            Log.Verbose(LogModule.SpeedupTray, "Stopping and closing popup dialogs");
            _popupDispatcher.Stop();

            Log.Verbose(LogModule.SpeedupTray, "Disconnecting from service");
            // Disconnect comes last, after every helper that might still use the communicator has
            // stopped.
            _container.Resolve<ServiceCommunicator>().DisconnectFromService();

            Log.Verbose(LogModule.SpeedupTray, "ExitThreadCore done");
         }
         catch (Exception e)
         {
            Log.Error(LogModule.All, "ExitThreadCore error: " + e.Message);
         }
         finally
         {
            // Runs even if an earlier step throws, so the message loop always ends.
            base.ExitThreadCore();
         }
      }

      protected override void Dispose(bool disposing)
      {
         // Managed members are disposed only on an explicit Dispose, not from a finalizer.
         if (disposing)
         {
            // dispose custom window
            if (_customWindow != null)
            {
               Log.Verbose(LogModule.SpeedupTray, "Disposing custom window");
               _customWindow.Dispose();
            }

            // dispose UI/systray components
            if (_components != null)
            {
               Log.Verbose(LogModule.SpeedupTray, "Disposing components");
               _components.Dispose();
            }
         }

         Log.Verbose(LogModule.SpeedupTray, "Disposing: " + disposing);
      }

      #region systray

      private void InitializeContext()
      {
         // The thread culture must be set before Localization.TrayIconHint is read a few lines
         // below.
         ServiceUtils.SetupLanguage();

         _components = new System.ComponentModel.Container();
         _notifyIcon = new NotifyIcon(_components);
         _notifyIcon.ContextMenuStrip = new ContextMenuStrip();
         // The resource icon is scaled to the system's small-icon size for the notification area.
         _notifyIcon.Icon = new Icon(Properties.Resources.TrayIcon, SystemInformation.SmallIconSize);
         _notifyIcon.Text = Localization.TrayIconHint;
         _notifyIcon.Visible = true;

         _notifyIcon.ContextMenuStrip.Opening += NotifyIconMenuOpening;
         _notifyIcon.MouseClick += NotifyIconMouseClick;
         _notifyIcon.MouseMove += NotifyIconMouseMove;
      }

      /// <summary>
      /// A cheap comparison against the cached Utils.CurrentCulture; the language is reloaded and
      /// the hint refreshed only on a mismatch.
      /// </summary>
      void NotifyIconMouseMove(object sender, MouseEventArgs e)
      {
         // if notification text is diffrent then selected language, update context menu and notification text
         if (_notifyIcon != null && Language.GetSelectedLanguage().CultureCode != Utils.CurrentCulture)
         {
            ServiceUtils.SetupLanguage();

            _notifyIcon.Text = Localization.TrayIconHint;
         }
      }

      void NotifyIconMenuOpening(object sender, CancelEventArgs e)
      {
         // selected language might change (by changing the Windows language) without the old process being informed about this change.
         // when the user opens context menu, update svc language to still be uptodate with the machine language
         ServiceUtils.SetupLanguage();

         // need to rebuild here due to language and enable/disable states settings
         _notifyIcon.ContextMenuStrip.Items.Clear();
         BuildContextMenuItems();
      }

      private void BuildContextMenuItems()
      {
         _notifyIcon.ContextMenuStrip.Items.Add(new ToolStripMenuItem(Localization.TrayIconMenuOpen, null, OpenMenuItemClick));
         // The check mark queries the service on each rebuild and shows false when Silent Mode is
         // not licensed or the read fails.
         _notifyIcon.ContextMenuStrip.Items.Add(new ToolStripMenuItem(Localization.SettingsSilentMode, null, SilentModeMenuItemClick) { Checked = SilentMode });

         // Only when the "ShowTrayExit" setting equals 1 are the test submenu and Exit item added;
         // otherwise the menu holds just Open and Silent Mode.
         if (ShowTrayExit())
         {
            var popupItem = new ToolStripMenuItem("Test popups");
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Boot Time popup", null, ShowBootTimeClick));
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Startup Guard popup", null, ShowStartupGuardClick));
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Issues popup", null, ShowIssuesClick));
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Fixed Issues popup", null, ShowFixedIssuesClick));
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Restarts popup", null, ShowRestartsClick));
            popupItem.DropDown.Items.Add(new ToolStripSeparator());
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Trial to free", null, ShowTrialToFreeClick));
            popupItem.DropDown.Items.Add(new ToolStripSeparator());
            // Each test item writes its number (1 to 7) to the "PopupTest" setting and then shows
            // the LicenseExpired dialog; see LicenseExpiredPopup.
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Expiring reminder", null, (System.Object sender, System.EventArgs args) => { LicenseExpiredPopup(7); }));
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Free - no cleanup", null, (System.Object sender, System.EventArgs args) => { LicenseExpiredPopup(1); }));
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Free - cleaned up", null, (System.Object sender, System.EventArgs args) => { LicenseExpiredPopup(2); }));
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Paid - no cleanup", null, (System.Object sender, System.EventArgs args) => { LicenseExpiredPopup(3); }));
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Paid - cleaned up", null, (System.Object sender, System.EventArgs args) => { LicenseExpiredPopup(4); }));
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Paid expired - cleaned up", null, (System.Object sender, System.EventArgs args) => { LicenseExpiredPopup(5); }));
            popupItem.DropDown.Items.Add(new ToolStripMenuItem("Paid expired - cleaned up", null, (System.Object sender, System.EventArgs args) => { LicenseExpiredPopup(6); }));

            _notifyIcon.ContextMenuStrip.Items.Add(popupItem);

            _notifyIcon.ContextMenuStrip.Items.Add(new ToolStripMenuItem("&Exit", null, ExitMenuItemClick));
         }
      }

      private void CreateUserSession()
      {
         // Keyed to the session of this process; the variable list is written only when its file
         // does not exist yet.
         UserModeHelper userHelper = new UserModeHelper(Process.GetCurrentProcess().SessionId);
         if (!File.Exists(userHelper.GetUserVarsFileName()))
         {
            userHelper.WriteEnvVarList();
         }
      }

      private void StartSpeedupUi()
      {
         try
         {
            // Launch failures are swallowed, so clicking the icon never brings down the tray.
            ProcessLauncher.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", "");
         }
         catch (Exception)
         {
         }
      }

      void NotifyIconMouseClick(object sender, MouseEventArgs e)
      {
         // on left mouse click start ui
         if (e.Button == MouseButtons.Left)
         {
            StartSpeedupUi();
         }
      }

      void OpenMenuItemClick(object sender, EventArgs e)
      {
         StartSpeedupUi();
      }

      void SilentModeMenuItemClick(object sender, EventArgs e)
      {
         // start app to show the silent mode upsell notice
         if (!_container.Resolve<ServiceCommunicator>().IsFeatureEnabled(LicenseFeature.SilentMode))
         {
            ProcessLauncher.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", Utils.AppStartPageToParam(AppStartPage.SilentMode));
         }
         else
         {
            // Toggles by writing the inverse of the value the getter reads from the service.
            SilentMode = !SilentMode;
         }
      }

      void ExitMenuItemClick(object sender, EventArgs e)
      {
         ExitThread();
      }

      #endregion

      #region Test popups 
      void ShowBootTimeClick(object sender, EventArgs e)
      {
         _popupDispatcher.ShowDialog(PopupDialogType.BootTime, false, true);
      }

      void ShowStartupGuardClick(object sender, EventArgs e)
      {
         _popupDispatcher.ShowDialog(PopupDialogType.StartupGuard, false, true);
      }

      void ShowIssuesClick(object sender, EventArgs e)
      {
         // Closes any open dialog, then writes a two-line file ("100" and "20000") into the
         // session directory; no popup is shown directly here.
         _popupDispatcher.CloseDialog();

         string fileName = Path.Combine(UserModeHelper.FullSessionDir, "issues.inf");
         File.WriteAllText(fileName, "100\r\n20000");
      }

      void ShowFixedIssuesClick(object sender, EventArgs e)
      {
         _popupDispatcher.CloseDialog();

         string fileName = Path.Combine(UserModeHelper.FullSessionDir, "issues.fixed.inf");
         File.WriteAllText(fileName, "100\r\n20000");
      }

      void ShowRestartsClick(object sender, EventArgs e)
      {

         // Resets the restart counter to its default, then restarts the dispatcher before showing
         // the Restarts dialog.
         Utils.WriteRegistryValue(_container, SettingsSections.BootOptimizer, BootOptimizerKeys.RestartsLeft, Defaults.NumberOfRestarts);

         _popupDispatcher.Stop();
         _popupDispatcher.Start();
         _popupDispatcher.ShowDialog(PopupDialogType.Restarts, false, true);
      }

      void ShowTrialToFreeClick(object sender, EventArgs e)
      {
         TrialToFreeManager manager = new TrialToFreeManager(_container);
         manager.ShowDialog();
      }

      void LicenseExpiredPopup(int number)
      {
         // The number is stored as a string through the string overload of WriteRegistryValue.
         Utils.WriteRegistryValue(_container, SettingsSections.General, "PopupTest", number.ToString());
         _popupDispatcher.ShowDialog(PopupDialogType.LicenseExpired, false, true);
      }

      #endregion

      #region Migration

      /// <summary>
      /// Migrate boot optimizer state aka startup guard, set new state machine
      /// and also add startup guard schedule task to speedup service
      /// </summary>
      private void MigrateBootOptimizer()
      {
         Log.Verbose(LogModule.SpeedupTray, "Starting boot optimizer migration");

         // Runs on TaskFactory under this method's name, tied to the migration token so shutdown
         // can cancel it.
         TaskFactory.Start(MethodInfo.GetCurrentMethod().Name,
            () =>
            {
               // timing problem: system state might not be initialized
               try
               {
                  // that's for innovation speedup, boot opt stays in idle state
                  // in innovationn speedup we have wait till the BO state is set to running to avoid overwriting it
                  ServiceUtils.WaitForServiceIsRunning(_container, _migrateBootOptimizerCancellationToken);

                  // if speedup was just updated, there might be a need to reset startup guard
                  if (ServiceUtils.ReadSetting(_container, SettingsSections.BootOptimizer, BootOptimizerKeys.ScheduledStartup, -1) == -1)
                  {
                     _container.Resolve<ServiceCommunicator>().RememberCurrentStartupState(new StartupGuardRememberCurrentStateArgs()
                        {
                           SessionId = Process.GetCurrentProcess().SessionId,
                           UpdateChangesOnly = false,
                        });
                  }

                  // The tick task is added on every start, whatever the migration check found.
                  _container.Resolve<ServiceCommunicator>().AddScheduledTask(new ScheduledTaskArgs()
                     {
                        TaskId = ScheduledTaskId.BootOptimizerTick,
                        SessionId = Process.GetCurrentProcess().SessionId
                     });
               }
               catch (Exception e)
               {
                  // Errors are only logged; migration is not retried in this run.
                  Log.Error(LogModule.SpeedupTray, "Unknown error migrating boot optimizer: " + e.Message);
               }
            },
            _migrateBootOptimizerCancellationToken.Token);
      }

      #endregion

      #region Read/write registry values

      private bool ShowTrayExit()
      {
         // Only the exact value 1 counts; a missing key reads as the default 0.
         return ServiceUtils.ReadSetting(_container, SettingsSections.General, "ShowTrayExit", 0) == 1;
      }

      private bool SilentMode
      {
         get
         {
            // The getter returns false when the feature is unlicensed or the read fails, whatever
            // is stored.
            return ServiceUtils.IsSilentMode(_container);
         }
         set
         {
            // Stored as "1" or "0", matching the "1".Equals check in IsSilentMode.
            ServiceUtils.WriteRegistryValue(_container, SettingsSections.UserInterface, "SilentMode", value ? "1" : "0");
         }
      }

      #endregion

      #region Service connection

      private void ConnectToService()
      {
         ServiceCommunicator communicator = _container.Resolve<ServiceCommunicator>();
         bool connected = false;

         Log.Verbose(LogModule.SpeedupTray, "Connecting to tray service pipe");
         // Initial attempt; a failure is not final, because the polling loop retries.
         connected = communicator.ConnectToService();

         // Initial state requires both a successful ConnectToService and a running service.
         connected = connected && communicator.ServiceRunning();

         // The task captures the local `connected` flag and updates it on its own thread.
         TaskFactory.Start(MethodInfo.GetCurrentMethod().Name,
            () =>
            {
               // Reconnects when the service reappears and disconnects when it disappears. For
               // example, connected=false with the service running leads to a reconnect; if that
               // reconnect returns false, the next tick tries again.
               while (!_connectionThreadCancellationToken.IsCancellationRequested)
               {
                  // Waits up to 500 ms per tick; cancellation releases the wait early, and the
                  // loop condition then exits.
                  _connectionThreadCancellationToken.Token.WaitHandle.WaitOne(500);
                  bool serviceRunning = communicator.ServiceRunning();

                  if (!connected && serviceRunning)
                  {
                     Log.Warning(LogModule.SpeedupTray, "Service is back, reconnecting to it");
                     connected = communicator.ConnectToService();
                  }

                  if (!serviceRunning && connected)
                  {
                     Log.Warning(LogModule.SpeedupTray, "Connection to service lost");
                     communicator.DisconnectFromService();
                     connected = false;
                  }
               }
            },
            _connectionThreadCancellationToken.Token);
      }

      #endregion
   
   }
}
