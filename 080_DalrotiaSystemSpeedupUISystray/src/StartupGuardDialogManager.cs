using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
	/// <summary>
	/// Polls the service for new autostart entries and shows a popup listing them. The popup can
	/// launch the main application.
	/// </summary>
	public class StartupGuardDialogManager : DialogManager
	{
		#region Fields (7)

		List<StartupGuardItem> _startupGuardChanges;
		string _bootOptimizerRegKey;
		RegistryKeyWatcher _settingWatcher;
		CancellationTokenSource _trackingTokenSource;
		bool _hideMicrosoft;
		bool _microsoftEntriesUpdated;
		bool _featureEnabled;

		#endregion Fields

		#region Constructors (1)

		public StartupGuardDialogManager(IUnityContainer container): base(container)
		{
			Type = PopupDialogType.StartupGuard;
			SettingSectionName = SettingsSections.BootOptimizer;
			SettingName = BootOptimizerKeys.StartupGuardNotifications;
			SettingDefault = Defaults.StartupGuardNotifications;
		}

		#endregion Constructors

		#region Methods (10)

		// Public Methods (3) 

		public override PopupDialog CreateDialog()
		{
			try
			{
				// The licence state is read each time a dialog is made, and it chooses the page
				// that the action button opens.
				_featureEnabled = IsFeatureEnabled();
				// register as Singleton instance.
				_container.RegisterType(
					typeof(object),
					typeof(ViewModels.StartupGuardWindowViewModel),
					typeof(StartupGuardWindowViewModel).Name,
					new ContainerControlledLifetimeManager());

				_container.RegisterType(
					typeof(IShow),
					typeof(PopupDialog),
					PopupDialogType.StartupGuard.ToString(),
					new ContainerControlledLifetimeManager(),
					new InjectionConstructor(PopupDialogType.StartupGuard));

				PopupDialog startupGuardWindow = _container.Resolve<PopupDialog>(PopupDialogType.StartupGuard.ToString());
				StartupGuardWindowViewModel vmStartupGuard = _container.Resolve<StartupGuardWindowViewModel>(typeof (StartupGuardWindowViewModel).Name);
				// The view model is a container singleton, so its state is reset on every
				// creation.
				// (The popup view model (140) keeps "do not show again" itself: no InitDontShow.)
				vmStartupGuard.SetChanges(Utils.ToBootWatchItems(_startupGuardChanges), _featureEnabled);
				startupGuardWindow.Container = _container;

				startupGuardWindow.Closed +=
					delegate
					{
						if (vmStartupGuard.ActionButtonIsPressed || vmStartupGuard.CloseButtonIsPressed)
						{
							// Acknowledging the popup makes the current entries the new baseline,
							// so the same changes are not reported again.
							RememberCurrentState(true);
						}

						if (vmStartupGuard.ActionButtonIsPressed)
						{
							// start speed up application
							ProcessLauncher.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", 
								// depending on whether the application is activated, either open the feature page or the License/Information/Support page
								Utils.AppStartPageToParam(_featureEnabled ? AppStartPage.BootOptimizer : AppStartPage.License_Information_Support));
						}

						// don't show popup again for at least 2 seconds, so it's re-activated
						TaskFactory.Start("DelayNextStartupGuardPopup", () =>
						{
							// ReleaseDialog is delayed two seconds so a poll that finishes right
							// after closing cannot reopen the popup at once.
							Thread.Sleep(2000);
							ReleaseDialog();
						});
					};

				return startupGuardWindow;
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.ComponentUISystray, "Can't create StartupGuardWindow, " + ex.Message);
				return null;
			}
		}

		public override void Initialize()
		{
			_bootOptimizerRegKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, SettingSectionName);
			_hideMicrosoft = HideMicrosoft();

			_settingWatcher = new RegistryKeyWatcher(_bootOptimizerRegKey, RegChangeNotifyFilter.Value);
			_settingWatcher.RegChanged += SettingWatcherOnRegChanged;
			_settingWatcher.Start();

			if (IsEnabled())
			{
				EnableStartupGuard();
			}
		}

		public override void Uninitialize()
		{
			// The watcher is stopped first so a registry change cannot re-enable tracking after
			// cancellation.
			_settingWatcher.Stop();
			if (_trackingTokenSource != null)
			{
				_trackingTokenSource.Cancel();
			}
		}

		// Private Methods (7) 

		private void RememberCurrentState(bool updateChangesOnly = false)
		{
			Log.Info(LogModule.ComponentUISystray, @"RememberCurrentState, updateChangesOnly = " + updateChangesOnly, false);
			_container.Resolve<ServiceCommunicator>().RememberCurrentStartupState(new StartupGuardRememberCurrentStateArgs
			{
				SessionId = Process.GetCurrentProcess().SessionId,
				UpdateChangesOnly = updateChangesOnly
			});
		}

		private int GetStartupGuardCheckPeriod()
		{
			try
			{
				string checkPeriodStr = Utils.ReadSetting(_container, SettingSectionName, Utils.StartupGuardCheckPeriodKey, Utils.StartupGuardCheckPeriodDefault);
				int checkPeriod = Convert.ToInt32(checkPeriodStr);
				// Polling is limited to at least 5 seconds. For example, a setting of 2 becomes
				// 5000 ms.
				if (checkPeriod < 5)
				{
					checkPeriod = 5;
				}
				// Convert seconds to milliseconds
				return checkPeriod * 1000;
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.ComponentUISystray, "Can't read setting StartupGuardCheckPeriod, " + ex.Message);
				return Convert.ToInt32(Utils.StartupGuardCheckPeriodDefault) * 1000;
			}
		}

		private bool HideMicrosoft()
		{
			try
			{
				string hideMicrosoftStr = Utils.ReadSetting(_container, SettingSectionName, BootOptimizerKeys.HideMicrosoftApps, Defaults.HideMicrosoft);
				// Only the value 1 hides Microsoft entries. A value that fails to parse falls back
				// to hiding them.
				return Convert.ToUInt32(hideMicrosoftStr) == 1;
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.ComponentUISystray, "Can't read setting HideMicrosoft, " + ex.Message);
				return true;
			}
		}

		private void SettingWatcherOnRegChanged(object sender, EventArgs eventArgs)
		{
			bool activated = IsEnabled();
			bool hideMicrosoft = HideMicrosoft();
			if (hideMicrosoft != _hideMicrosoft)
			{
				// Showing Microsoft entries needs a tracking restart to load them, and this is
				// done only once per process.
				if (!_microsoftEntriesUpdated && !hideMicrosoft && activated)
				{
					DisableStartupGuard();
					EnableStartupGuard(); // Microsoft entries are not loaded until tracking task restarts
					_microsoftEntriesUpdated = true;
				}
				_hideMicrosoft = hideMicrosoft;
			}

			// Every registry change in the section re-evaluates the enabled state.
			// EnableStartupGuard is a no-op while tracking already runs.
			if (activated)
			{
				EnableStartupGuard();
				return;
			}
			DisableStartupGuard();
		}

		// v2.3: There is a bug that could happen when the Windows service is started without the UI, because these are the steps:
		// 1. Service is started but there is no tray so command to call RememberCurrentStartupState in OnStartCommand is not executed
		// 2. UI is started and the service command to remember startup state is called, simultaneously the command to get changes is also started by UI
		// 3. We get the changes but they are not fresh remembered
		// SOLUTION v2.5: Check that ServiceProxy has been created to detect the service is already up and running
		private void EnableStartupGuard()
		{
			// A non-null source means tracking is running, which keeps a single polling task.
			if (_trackingTokenSource != null)
			{
				return;
			}

			CancellationTokenSource trackingTokenSource = new CancellationTokenSource();
			_trackingTokenSource = trackingTokenSource;
			int sessionId = Process.GetCurrentProcess().SessionId;
			int checkPeriod = GetStartupGuardCheckPeriod();

			TaskFactory.Start("StartupGuard", () =>
			{
				// Do not detect any change until service is ready to provide candidates
				Utils.WaitForServiceIsRunning(_container, trackingTokenSource);

				// First time detection, start detection from here, not from application start (that takes some seconds until tray is shown)
				RememberCurrentState();

				// next detections
				while (true)
				{
					// True means tracking was cancelled, so the task ends. A false result means
					// the period elapsed.
					bool timeout = trackingTokenSource.Token.WaitHandle.WaitOne(checkPeriod);
					if (timeout) return;

					// While the main application window is open, changes are not fetched and stay
					// pending for a later poll.
					if (GlobalFunctions.FindWindowByClassAndTitleErrorHandled("Dalrotia.SystemSpeedup.UI.Application.exe",
						Localization.QuaneTo) <= 0)
					{
						StartupGuardGetChangesResponse result = _container.Resolve<ServiceCommunicator>().GetStartupChanges(sessionId);
						// Restart and Error responses skip only this round, and the loop polls
						// again after the next period.
						if (result.Response == EResponse.Restart) continue;
						if (result.Response == EResponse.Error) continue;
						if (result.Items.Count > 0)
						{
							_startupGuardChanges = result.Items;
							ShowDialog(true);
						}
					}
				}
			}, _trackingTokenSource.Token);
		}

		private void DisableStartupGuard()
		{
			if (_trackingTokenSource == null)
			{
				return;
			}

			//cancel all long running task
			_trackingTokenSource.Cancel();
			// Setting it to null lets EnableStartupGuard start a new task later.
			_trackingTokenSource = null;
		}

		private bool IsFeatureEnabled()
		{
			return _container.Resolve<ServiceCommunicator>().IsFeatureEnabled(LicenseFeature.BootOptimizer);
		}
		#endregion Methods
	}
}
