/*
 * Runs a restart countdown popup for a boot optimization that spans several restarts. Initialize
 * reads the stored restarts-left count, decrements it, and then reacts to a "systemready.r" file
 * in the session directory, whether it is already there or reported later by a SessionFileWatcher.
 * The file's content decides whether the dialog is shown alone or with a countdown task that
 * closes it and asks the service to restart Windows. If the user closes the dialog with a button,
 * the countdown is cancelled and they are asked whether to stop the optimization; answering no
 * writes the watch file back with a context value.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
	public class RestartsDialogManager : DialogManager
	{
		#region Fields (7)

		SessionFileWatcher _systemReadyWatcher;
		string _watchFileFullPath;
		int _numberOfRestarts;
		/// <summary>
		/// Set just before the countdown closes the dialog, so the Closed handler skips the stop
		/// query.
		/// </summary>
		bool _closedByTimer;
		CancellationTokenSource _cancellationTokenSource;
		readonly object _synchActivateRestartTimer = new object();
		/// <summary>
		/// Kept across activations and reloaded from settings only once it reaches zero or below,
		/// so a cancelled countdown picks up from its remaining seconds.
		/// </summary>
		int _secondsLeft;
		#endregion Fields

		#region Constructors (1)

		public RestartsDialogManager(IUnityContainer container) : base(container)
		{
			Type = PopupDialogType.Restarts;
		}

		#endregion Constructors

		#region Methods (7)

		// Public Methods (3) 

		public override void Initialize()
		{
			// The NumberOfRestarts setting is only the fallback when RestartsLeft is absent.
			string defaultNumberOfRestarts = Utils.ReadSetting(_container, SettingsSections.BootOptimizer, BootOptimizerKeys.NumberOfRestarts,
				Defaults.NumberOfRestarts);
			_numberOfRestarts = Utils.ReadSetting(_container, SettingsSections.BootOptimizer, BootOptimizerKeys.RestartsLeft,
				Convert.ToInt32(defaultNumberOfRestarts));

			DecreaseNumberOfRestarts();

			_watchFileFullPath = Path.Combine(UserModeHelper.FullSessionDir, "systemready.r");
			// Handles a watch file that already exists when Initialize runs.
			if (File.Exists(_watchFileFullPath))
			{
				OnWatchFileFound(this, null);
			}
			_systemReadyWatcher = new SessionFileWatcher("systemready.r", OnWatchFileFound);
		}

		public override void Uninitialize()
		{
			if (_systemReadyWatcher != null)
			{
				_systemReadyWatcher.Stop();
			}

			if (_cancellationTokenSource != null)
			{
				_cancellationTokenSource.Cancel();
				_cancellationTokenSource = null;
			}
		}

		public override PopupDialog CreateDialog()
		{
			Log.Info(LogModule.ComponentUISystray, @"Create Restart dialog");
			_closedByTimer = false;

			// register as Singleton instance.
			_container.RegisterType(
				typeof(object),
				typeof(ViewModels.RestartsWindowViewModel),
				typeof(RestartsWindowViewModel).Name,
				new ContainerControlledLifetimeManager());
			// Register PopupDialog. We need a new instance of PopupDialog everytime we show a new dialog
			// in order not to get an error that window has already been closed
			_container.RegisterType(
				typeof(IShow),
				typeof(PopupDialog),
				PopupDialogType.Restarts.ToString(),
				new ContainerControlledLifetimeManager(),
				new InjectionConstructor(PopupDialogType.Restarts));

			// resolve the window
			PopupDialog restartsWindow = _container.Resolve<PopupDialog>(PopupDialogType.Restarts.ToString());
			// Resolved under the same name it was registered with, using container-controlled
			// lifetime, so ActivateRestartTimer updates this same view model instance.
			RestartsWindowViewModel vmRestarts = _container.Resolve<RestartsWindowViewModel>(typeof(RestartsWindowViewModel).Name);
			vmRestarts.NumberOfRestarts = _numberOfRestarts;
			vmRestarts.SecondsLeft = -1;
			restartsWindow.Container = _container;

			restartsWindow.Closed +=
				delegate
				{
					Log.Info(LogModule.ComponentUISystray, @"Restart dialog is closed");
					if (vmRestarts.ActionButtonIsPressed || vmRestarts.CloseButtonIsPressed)
					{
						// Records whether a countdown was running, which decides the context value
						// written back below.
						bool restartTimerStopped = false;
						if (_cancellationTokenSource != null)
						{
							restartTimerStopped = true;
							_cancellationTokenSource.Cancel();
							_cancellationTokenSource = null;
						}

						// The stop query is asked only when a user closed the dialog, not the
						// countdown.
						if (!_closedByTimer)
						{
							_container.RegisterType(typeof(IMessageBox), typeof(MessageBoxService));
							IMessageBox messageBox = _container.Resolve<IMessageBox>();
							bool? result = messageBox.Show(Localization.StopBootOptimizationQuery.Replace("\\n", "\r\n"),
								MessageBoxButton.YesNo, MessageBoxImage.Question, false);

							// Write registry
							if (result.HasValue && result.Value == true)
							{
								// -1 marks the optimization as stopped; DecreaseNumberOfRestarts
								// and OnWatchFileFound then leave it alone.
								Utils.WriteRegistryValue(_container, SettingsSections.BootOptimizer, BootOptimizerKeys.RestartsLeft, -1);
							}
							else
							{
								if (restartTimerStopped)
								{
									// "1" falls into the default case of OnWatchFileFound, which
									// shows the dialog and restarts the countdown; "0" shows the
									// dialog only.
									File.WriteAllText(_watchFileFullPath, "1");
								}
								else
								{
									File.WriteAllText(_watchFileFullPath, "0");
								}
							}
						}
					}
					ReleaseDialog();
				};

			return restartsWindow;
		}

		// Private Methods (4) 

		private void ActivateRestartTimer()
		{
			// The lock covers only replacing the token source; any earlier source is cancelled
			// before the new one is created.
			lock (_synchActivateRestartTimer)
			{
				Log.Info(LogModule.ComponentUISystray, @"Activate restart timer");
				if (_cancellationTokenSource != null)
				{
					_cancellationTokenSource.Cancel();
				}
				_cancellationTokenSource = new CancellationTokenSource();
			}


			RestartsWindowViewModel vmRestarts = _container.Resolve<RestartsWindowViewModel>(typeof(RestartsWindowViewModel).Name);
			if (_secondsLeft <= 0)
			{
				_secondsLeft = Utils.ReadSetting(_container, SettingsSections.BootOptimizer, BootOptimizerKeys.SecondsToRestart, Convert.ToInt32(Defaults.SecondsToRestart));
			}

			_container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(new Action(() =>
			{
				vmRestarts.SecondsLeft = _secondsLeft;
				vmRestarts.Animated = true;
			}));

			// cancellable, long running task
			TaskFactory.Start("RestartTimer", () =>
			{
				// With _secondsLeft = 3, the loop displays 3, 2 and 1 (post-decrement), waiting
				// one second after each, and then restarts Windows. WaitOne returns true only when
				// the token is cancelled, which ends the task without a restart.
				while (_secondsLeft > 0)
				{
					_container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(new Action(() =>
					{
						vmRestarts.SecondsLeft = _secondsLeft--;
					}));
					bool timeout = _cancellationTokenSource.Token.WaitHandle.WaitOne(Convert.ToInt32(TimeSpan.FromSeconds(1).TotalMilliseconds));
					if (timeout) return;
				}

				_container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(new Action(() =>
				{
					// Set before CloseWindow runs, because closing raises the Closed handler,
					// which reads this flag.
					_closedByTimer = true;
					vmRestarts.CloseWindow.Execute(null);
					Log.Verbose(LogModule.ComponentUICommon, @"Restarting Windows ...");
					_container.Resolve<ServiceCommunicator>().RestartWindows();
				}));
			}, _cancellationTokenSource.Token);
		}

		private void DecreaseNumberOfRestarts()
		{
			// A RestartsLeft value that is absent, or stored as -1, means no run is active, so
			// nothing is decremented. Example: if RestartsLeft is 2, it becomes 1 and is written
			// back. If it is 0, it stays 0.
			if (_numberOfRestarts < 0
				|| Utils.ReadSetting(_container, SettingsSections.BootOptimizer, BootOptimizerKeys.RestartsLeft, -1) == -1)
			{
				return;
			}

			if (_numberOfRestarts > 0)
			{
				_numberOfRestarts--;
				Utils.WriteRegistryValue(_container,
					SettingsSections.BootOptimizer,
					BootOptimizerKeys.RestartsLeft,
					_numberOfRestarts);
			}

			Log.Info(LogModule.ComponentUISystray, @"Restarts left: " + _numberOfRestarts);
		}

		/// <summary>
		/// Files larger than maxFileSize (one byte by default), or files that can't be read, yield
		/// "default", which selects the default switch branch.
		/// </summary>
		private string ReadWatcherFileContent(long maxFileSize = 1)
		{
			string result = "default";
			try
			{
				var file = new FileInfo(_watchFileFullPath); // if the get length fails, the reading will fail too no use to sync and make double IO calls
				long fileSize = file.Length;
				if (fileSize <= maxFileSize)
				{
					result = File.ReadAllText(_watchFileFullPath);
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.ComponentUISystray, string.Format("Can't read {0} error = {1}", _watchFileFullPath, ex.Message));
			}
			return result;
		}

		private void OnWatchFileFound(object sender, FileSystemEventArgs args)
		{
			TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
			{
				string propagationContext = ReadWatcherFileContent();
				try
				{
					// The file is deleted once read, so each new write of it starts a new round.
					File.Delete(_watchFileFullPath);
				}
				catch (Exception ex)
				{
					Log.Error(LogModule.ComponentUISystray, @"Can't delete restart watch file, error = " + ex.Message);
				}

				Log.Info(LogModule.ComponentUISystray, @"Restart context: " + propagationContext);

				// The count is read from settings here, not from the field, so a -1 written by the
				// stop query is respected.
				int numberOfRestarts = Utils.ReadSetting(_container, SettingsSections.BootOptimizer, BootOptimizerKeys.RestartsLeft, -1);
				if (numberOfRestarts > 0)
				{
					switch (propagationContext)
					{
						case "r":
							// With context "r", nothing is shown while the application window is
							// found (a non-zero result).
							if (GlobalFunctions.FindWindowByClassAndTitleErrorHandled("Dalrotia.SystemSpeedup.UI.Application.exe",
								Localization.QuaneTo) != 0)
							{
								break;
							}

							ShowDialog();
							ActivateRestartTimer();
							break;
						case "0":
							ShowDialog();
							break;
						default:
							ShowDialog();
							ActivateRestartTimer();
							break;
					}
				}
				else if (numberOfRestarts == 0 && !GlobalFunctions.IsVistaOrHigher())
				{
					// A count that has reached zero on systems older than Vista is marked as
					// stopped.
					Utils.WriteRegistryValue(_container, SettingsSections.BootOptimizer, BootOptimizerKeys.RestartsLeft, -1);
				}
			});
		}

		#endregion Methods
	}
}
