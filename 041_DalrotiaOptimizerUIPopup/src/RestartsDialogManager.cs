/*
 * Shows a restart countdown popup set up from the process command line and, unless it is stopped,
 * reboots Windows when the countdown ends. CreateDialog registers the dialog and its view model as
 * container singletons and parses the arguments through GetRestartsFromCmdLine, which may start
 * ActivateRestartTimer's background countdown. It also hooks the Closed event. The countdown
 * shares _secondsLeft, _closedByTimer and _cancellationTokenSource with the close handler and
 * Uninitialize, and both of those can cancel it. When the user closes the dialog with a button,
 * they are asked whether to cancel the boot optimization through the optimizer host or to relaunch
 * this process with its original arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;

using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.ViewModels;
using Dalrotia.Optimizer.UI.Views;

using Dalrotia.Optimizer.Core.Common.Library;

using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Popup
{
	public class RestartsDialogManager : DialogManager
	{
		#region Fields

		/// <summary>
		/// Values parsed from command-line positions 2 to 5; the countdown task also decrements
		/// _secondsLeft.
		/// </summary>
		private int _restartMode;
		private int _numberOfRestarts;
		private int _restartsLeft;
		private int _secondsLeft;
		/// <summary>
		/// Guards replacing _cancellationTokenSource, so a second activation cancels the earlier
		/// countdown before it creates a new token source.
		/// </summary>
		private readonly object _synchActivateRestartTimer = new object();
		private CancellationTokenSource _cancellationTokenSource;
		/// <summary>
		/// Set on the UI thread just before the timer closes the window, so the Closed handler
		/// skips the cancel-or-relaunch prompt.
		/// </summary>
		private bool _closedByTimer;

		#endregion Fields

		#region Constructor

		public RestartsDialogManager(IUnityContainer container)
			: base(container)
		{
			PopupType = PopupDialogType.Restarts;
		}

		#endregion Constructor

		#region Methods

		public override void Initialize()
		{
			ShowDialog();
		}

		/// <summary>
		/// Stops any running countdown so that no reboot follows once the manager is torn down.
		/// </summary>
		public override void Uninitialize()
		{
			if (_cancellationTokenSource != null)
			{
				_cancellationTokenSource.Cancel();
				_cancellationTokenSource = null;
			}
		}

		public override PopupDialog CreateDialog()
		{
			Log.Info(LogModule.UI, "Create Restart dialog");
			_closedByTimer = false;

			// The container-controlled lifetime makes these resolves return one shared instance,
			// so ActivateRestartTimer and the Closed handler work on the same view model.
			Container.RegisterType<object, RestartsWindowViewModel>(typeof(RestartsWindowViewModel).Name, new ContainerControlledLifetimeManager());
			Container.RegisterType<IShow, PopupDialog>(PopupDialogType.Restarts.ToString(), new ContainerControlledLifetimeManager(), new InjectionConstructor(PopupDialogType.Restarts));
			PopupDialog dialog = Container.Resolve<PopupDialog>(PopupDialogType.Restarts.ToString());
			var vmRestarts = Container.Resolve<RestartsWindowViewModel>(typeof(RestartsWindowViewModel).Name);

			// A null dialog is returned when the arguments are missing, no restarts remain, the
			// mode is unknown, or mode 0 finds the optimizer window already open.
			if (!GetRestartsFromCmdLine())
			{
				return null;
			}

			vmRestarts.NumberOfRestarts = _restartsLeft;
			vmRestarts.SecondsLeft = -1;

			dialog.Container = Container;
			dialog.Closed += (sender, args) =>
			{
				Log.Info(LogModule.UI, "Restart dialog is closed");
				// Only a button press leads to the prompt below; any other close just releases the
				// dialog.
				if (vmRestarts.ActionButtonIsPressed || vmRestarts.CloseButtonIsPressed)
				{
					if (_cancellationTokenSource != null)
					{
						_cancellationTokenSource.Cancel();
						_cancellationTokenSource = null;
					}

					// Restart is canceled by user
					if (!_closedByTimer)
					{
						// If we have a ultra boot optimization, cancel this
						Container.RegisterType<IMessageBox, MessageBoxService>();
						IMessageBox messageBox = Container.Resolve<IMessageBox>();

						// Ask for cancel of the boot optimization
						var result = messageBox.Show(Localization.StopBootOptimizationQuery.Replace("\\n", "\r\n"), MessageBoxButton.YesNo, MessageBoxImage.Question, true);
						// A null result counts as No, which relaunches this process instead of
						// cancelling the optimization.
						if (result.HasValue && result.Value)
						{
							CancelUltraBootOptimization();
						}
						else
						{
							// Copy current process command line for restart
							string[] cmdLine = Environment.GetCommandLineArgs();
							string arguments = string.Empty;
							// Arguments after the executable path are joined with single spaces,
							// e.g. {exe, a, b} gives "a b".
							if (cmdLine.Count() > 1)
							{
								for (int i = 1; i < cmdLine.Count(); i++)
								{
									arguments += cmdLine[i] + " ";
								}
							}
							ProcessLauncher.Start(cmdLine[0], arguments.TrimEnd());
						}
					}
				}

				// Runs on every close, whichever path was taken above.
				ReleaseDialog();
			};

			return dialog;
		}

		/// <summary>
		/// Expects at least six arguments: index 2 is the mode, 3 the total restarts, 4 the
		/// restarts left and 5 the countdown seconds.
		/// </summary>
		private bool GetRestartsFromCmdLine()
		{
			_restartMode = 0;
			_numberOfRestarts = 0;
			_restartsLeft = 0;
			_secondsLeft = 0;

			var cmdLine = Environment.GetCommandLineArgs();
			if (cmdLine.Count() < 6)
			{
				Log.Error(LogModule.Popup, "Wrong RestartsWindow arguments (" + cmdLine.Count() + ")");
				return false;
			}

			// A parse failure is logged and the fields not yet parsed stay 0; e.g. a bad value at
			// index 3 leaves _restartsLeft at 0, so the method returns false.
			try
			{
				_restartMode = Convert.ToInt32(cmdLine[2]);
				_numberOfRestarts = Convert.ToInt32(cmdLine[3]);
				_restartsLeft = Convert.ToInt32(cmdLine[4]);
				_secondsLeft = Convert.ToInt32(cmdLine[5]);
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.Popup, "Invalid RestartsWindow arguments: " + ex.Message);
			}

			if (_restartsLeft <= 0)
				return false;

			switch (_restartMode)
			{
				case 0: //after every setting
					{
						const string optimizerClassName = "Dalrotia.Optimizer.UI.Application.exe";
						// A nonzero handle means that window is open, so neither a dialog nor a
						// countdown is started.
						if (GlobalFunctions.FindWindowByClassAndTitleErrorHandled(optimizerClassName, Localization.QuaneTo) != 0)
						{
							return false;
						}
						ActivateRestartTimer();
						break;
					}
				// Mode 1 shows the dialog without a countdown.
				case 1:
					{
						break;
					}
				case 2: //after every setting - internal mode
					{
						ActivateRestartTimer();
						break;
					}
				default:
					return false;
			}

			return true;
		}

		private void ActivateRestartTimer()
		{
			lock (_synchActivateRestartTimer)
			{
				Log.Info(LogModule.UI, "Activate restart timer");
				if (_cancellationTokenSource != null)
				{
					_cancellationTokenSource.Cancel();
				}
				_cancellationTokenSource = new CancellationTokenSource();
			}

			var vmRestarts = Container.Resolve<RestartsWindowViewModel>(typeof(RestartsWindowViewModel).Name);
			// With no seconds given, the token source is still replaced but no countdown runs.
			if (_secondsLeft <= 0)
				return;

			var dispatcher = Container.Resolve<System.Windows.Threading.Dispatcher>();

			dispatcher.Invoke(new Action(() =>
			{
				vmRestarts.SecondsLeft = _secondsLeft;
				vmRestarts.Animated = true;
			}));

			TaskFactory.Start("RestartTimer", () =>
			{
				// Each pass shows the current value and then decrements it; with 3 seconds it
				// shows 3, 2 and 1 one second apart, then reboots.
				while (_secondsLeft > 0)
				{
					var innerDispatcher = Container.Resolve<System.Windows.Threading.Dispatcher>();
					innerDispatcher.Invoke(new Action(() => vmRestarts.SecondsLeft = _secondsLeft--));

					// Returns true as soon as the token is cancelled, which ends the task without
					// a reboot; otherwise it waits one second.
					bool result = _cancellationTokenSource.Token.WaitHandle.WaitOne(1000);
					if (result)
						return;
				}

				Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(new Action(() =>
				{
					// Restart windows
					_closedByTimer = true;
					vmRestarts.CloseWindow.Execute(null);
					Log.Verbose(LogModule.Popup, "Restarting Windows ...");
					PowerApi.Reboot();
				}));
			}, _cancellationTokenSource.Token);
		}

		private void CancelUltraBootOptimization()
		{
			Log.Verbose(LogModule.Popup, "Cancelling ultra boot optimization");
			var ohClient = new OptimizerHostCommandsClient();

			// If the connection fails, nothing is started.
			if (ohClient.Connect())
			{
				var namePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.Optimizer.UI.Popup.exe");
				var argument = string.Format("{0} cancelultrabootoptimization", PopupType.ToString());
				// Asks the host to start the popup executable from this assembly's directory,
				// hidden, with the popup type and cancelultrabootoptimization as its arguments.
				ohClient.StartProcess("OptimizerCancelUltraBootOptimization", namePath, argument, (int)NativeMethods.WindowShowStyle.SW_HIDE);
				ohClient.Disconnect();
			}
		}
		#endregion Methods
	}
}
