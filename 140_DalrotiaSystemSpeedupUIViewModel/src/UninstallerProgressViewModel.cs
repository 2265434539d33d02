/*
 * Drives the uninstall progress page. Items and the repair/modify flags must be set before the
 * view shows. OnShowView picks the action verb, subscribes to the service's progress event and
 * sends the list to the uninstaller service. Each progress event records the finished item's
 * result and moves the displayed name, index and percentage on. The last event, an empty list, a
 * failed start or a cancel all end in OnUninstallFinished, which unsubscribes, hands the items and
 * flags to the done view model and switches the main window to the done view.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Common.Messaging;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
	public class UninstallerProgressViewModel : ViewModel2, IViewModelEvents
	{
		[Dependency]
		public IUninstallerServiceClient UninstallerService { get; set; }

		public List<ApplicationViewItem> Items { get; set; }
		public bool IsRepair { get; set; }
		public bool IsModify { get; set; }

		public object Texts => Container.Resolve<Localization>();

		/// <summary>
		/// Yields 0 when Items is null, such as after OnHideView.
		/// </summary>
		public int TotalApplications => Items?.Count ?? 0;

		/// <summary>
		/// Also notifies ActionText because the formatted action text embeds this index.
		/// </summary>
		public uint CurrentApplicationIndex
		{
			get => _currentApplicationIndex;
			set
			{
				_currentApplicationIndex = value;
				Update("CurrentApplicationIndex");
				Update("ActionText");
			}
		}

		public double ProgressValue
		{
			get => _progressValue;
			set
			{
				_progressValue = value;
				Update("ProgressValue");
				Update("ActionText");
			}
		}

		/// <summary>
		/// The getter formats the stored verb with the current index and the total, such as index 2
		/// of 5. The setter stores only the verb.
		/// </summary>
		public string ActionText
		{
			get => string.Format(Localization.UninstallerProgressFormatString,
			                     _actionText,
			                     _currentApplicationIndex,
			                     TotalApplications);
			set
			{
				_actionText = value;
				Update("ActionText");
			}
		}

		public bool ShowCancelButton
		{
			get => _showCancelButton;
			set
			{
				_showCancelButton = value;
				Update("ShowCancelButton");
			}
		}

		public string ProgressText
		{
			get => _currentApplication;
			set
			{
				_currentApplication = value;
				Update("ProgressText");
			}
		}

		private uint _currentApplicationIndex;
		private string _currentApplication = string.Empty;
		private double _progressValue;
		private string _actionText = string.Empty;
		private bool _showCancelButton = true;

		public bool OnShowView()
		{
		    // With nothing to process, the page goes straight to the done view without contacting
		    // the service, and returns false.
		    if (Items == null || Items.Count == 0)
		    {
		        OnUninstallFinished();
                return false;
            }

            if (IsRepair)
		    {
		        ActionText = Localization.UninstallerRepairing;
		    }
		    else if (IsModify)
            {
                ActionText = Localization.UninstallerModifying;
            }
            else
		    {
		        ActionText = Localization.UninstallerUninstalling;
		    }

            // Shows the first item and index 1 before the service reports any progress.
            ProgressText = Items[0].Name;
			CurrentApplicationIndex = 1;
			Update("TotalApplications");
		    Log.Info(LogModule.UI, "Start uninstallation");
			// Subscribing before UninstallApplications is called lets progress raised once the
			// call starts reach the handler.
			UninstallerService.UninstallationProgressChanged += OnUninstallationProgressChanged;

            var aii = new List<ApplicationItem>();
            foreach (var item in Items)
                aii.Add(item);

            DefaultResponse response = UninstallerService.UninstallApplications(
                new UninstallerUninstallListArgs
                {
                    ApplicationsToUninstall = aii,
                    IsRepair = IsRepair,
                    IsModify = IsModify
                });

			// A non-success response ends the run immediately: the handler is removed and the done
			// page is shown.
			if (response.Response != EResponse.Success )
			{
			    Log.Error(LogModule.UI, $"Error on uninstallation: response is {response.Response}");
				OnUninstallFinished();
				return false;
			}

			return true;
		}

		private void OnUninstallationProgressChanged(UninstallationProgressResponse response)
		{
		    Log.Info(LogModule.UI, "New uninstallation progress");

            // Progress for an id that is not in Items is ignored, and nothing is updated.
            var item = Items.Find(i => i.Id == response.UninstallationId);

            if (item == null)
                return;

            item.OperationSuccessful = response.UninstallationSucceeded;

            Log.Info(LogModule.UI, $"Uninstallation was successful: {item.OperationSuccessful}");


            // The batch is done once the reported index reaches the total, such as index 3 of 3.
            if (response.UninstallationIndex >= response.TotalUninstallations)
			{
				OnUninstallFinished();
				return;
			}

            Log.Info(LogModule.UI, "Next uninstallation in progress");

            var nextitem = Items.Find(i => i.Id == response.NextUninstallationId);

		    if (nextitem == null)
		        return;

            ProgressText = nextitem.Name;

			// The percentage uses the index before it advances. With 4 items, the first completion
			// gives 1/4*100 = 25, and the index then moves to the next item.
			ProgressValue = ((double)CurrentApplicationIndex / (double)TotalApplications) * 100;
			CurrentApplicationIndex = response.NextUninstallationIndex;
		}

		private void OnUninstallFinished()
		{
		    Log.Info(LogModule.UI, "Uninstallation finished");

            // Runs on every finishing path, so later service events no longer reach this instance.
            UninstallerService.UninstallationProgressChanged -= OnUninstallationProgressChanged;
            var uninstallerDoneViewModel = (UninstallerDoneViewModel)Container.Resolve<object>("UninstallerDoneViewModel");

            uninstallerDoneViewModel.Items = Items;
            uninstallerDoneViewModel.IsModify = IsModify;
            uninstallerDoneViewModel.IsRepair = IsRepair;

            // Navigation runs on the UI dispatcher because this method can be called from a
            // service event or a background task. If no dispatcher resolves, navigation is
            // skipped.
            Container.Resolve<System.Windows.Threading.Dispatcher>()?.Invoke(() =>
			{
				var mainWindowViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
				mainWindowViewModel?.SetContentView("UninstallerDone", animation: PanelAnimationInfo.Animation.Slide, direction: PanelAnimationInfo.Direction.Down_to_Up, notifyParent: true);
			});
		}
		
		public void OnHideView()
		{
            // Dropping the list also makes TotalApplications report 0 until the next run sets
            // Items.
            Items = null;
            
		    // Hide taskbar notification
		    Messenger.Default.Send(new WindowProgressMessage()
            {
		        ProgressState = System.Windows.Shell.TaskbarItemProgressState.None,
		        ProgressValue = 0
            });
        }

		public ICommand CancelCommand => GetCommand("CancelCommand", () => 
		{
			// Runs off the UI thread. It shows the cancelling text, asks the service to cancel and
			// waits two seconds, then finishes without waiting for a confirming event.
			TaskFactory.Start("CancelUninstallation", () =>
			{
				_actionText = Localization.UninstallerCancelling;
				Update("ActionText");
				UninstallerService.CancelUninstallation();
				Thread.Sleep(2000);
				OnUninstallFinished();
			});
		});
	}
}
