/*
 * Lets the user choose which local drives to analyze and starts the analysis. Showing the view
 * rebuilds the drive list from the utilities service, joins each drive to its last defragmentation
 * date from the defragmenter statistics, and then applies check states stored in the
 * "Defragmenter" settings section; hiding it drops the list. The analyze command saves the check
 * states, refuses to start while another requester holds the defragmenter, and otherwise sends the
 * checked drive letters to the analyze page and switches to it. Each drive's CheckedChanged
 * refreshes the select-all state and the command's enabled state.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Infrastructure;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Infrastructure.Common.Library;
using Message = Dalrotia.SystemSpeedup.Infrastructure.Common.Library.Message;
using MessageBoxButton = Dalrotia.SystemSpeedup.UI.Common.MessageBoxButton;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
	public class DefragmenterSelectDrivesViewModel : DefragmenterBaseViewModel, IViewModelEvents
	{
		public bool OnShowView()
		{
			InitializeView();
			return true;
		}

		public void OnHideView()
		{
			FinalizeView();
		}

		public ICommand BackCommand
		{
			get
			{
				return GetCommand("BackCommand", new Action(() =>
				{
					Log.Verbose(LogModule.GUI, "<Defragmenter> Received back command");
					MixpanelHelper.SendClickEvent(MixpanelService, "defragmenter back");
					Exit();
				}));
			}
		}

		public ICommand AnalyzeCommand
		{
			get
			{
				return GetCommand("AnalyzeCommand", new Action(() =>
				{
					Log.Verbose(LogModule.GUI, "<Defragmenter> Received analyze command");

					// The analysis does not start unless at least one hundred megabytes of memory
					// are available; the user gets the low-memory warning instead.
					if (!MemoryUsage.Available(MemoryUsage.OneHundredMegabyte))
					{
						MemoryUsage.ShowLowMemoryWarning(Container, "defrag analyze");
						return;
					}

					MixpanelHelper.SendClickEvent(MixpanelService, "defragmenter analyze");
					// Check states are saved before the busy check, so the selection is kept even
					// when the analysis is refused.
					SaveDrivesChecked();
					var status = DefragmenterService.GetStatus();

					// A busy service is refused only when the optimizer is not the requester; if
					// the optimizer holds it, the analysis goes ahead.
					if (status.Response == EResponse.Busy && status.Requester != DefragRequester.DEFRAG_REQUESTER_OPTIMIZER)
					{
						// The warning box is shown from a started task, so the command returns
						// without waiting for the user to close it.
						TaskFactory.Start("ShowDefragmenterIsRunningText", () =>
						{
							MessageBox.Show(CustomTextHelper.GetDefragmenterIsRunningText(status.Requester),
								MessageBoxButton.OK,
								Dalrotia.SystemSpeedup.UI.Common.MessageBoxImage.Warning,
								false);
						});
						return;
					}

					var drives = Drives.Where(drive => drive.Checked && drive.Letter != '?').Select(drive => drive.Letter).ToList();
					SendMessage("DefragmenterAnalyze", new StartDefragmenterAnalyzeMessage
					{
						Drives = drives
					});

					ShowPage("DefragmenterAnalyze");
				}), () =>
				{
					// Enabled when any drive is checked, whatever its letter; with the list
					// dropped after hiding, it is disabled.
					return Drives != null && Drives.Any(drive => drive.Checked);
				});
			}
		}

		private bool GetDriveChecked(UtilsGetDrivesResponseItem item)
		{
			// Of the two types the list accepts, only normal drives without the compressed flag
			// start checked. A stored setting then overrides this.
			return item.Flags != UtilsGetDrivesFlags.UTILS_GET_DRIVES_FLAG_COMPRESSED &&
					item.Type == UtilsGetDrivesType.UTILS_GET_DRIVES_TYPE_NORMAL;
		}

		private DateTime GetDriveLastDefragmentation(UtilsGetDrivesResponseItem item, DefragmenterGetStatisticsResponse stats)
		{
			if (!string.IsNullOrWhiteSpace(item.Name) && stats.Drives != null)
			{
				foreach (var statisticsDrive in stats.Drives)
				{
					// The whole statistics drive string must equal the name's first character,
					// case-insensitive; for example a name "d:\" gives "D", which matches a
					// statistics entry "d" but not "d:". With no match the date stays MinValue,
					// shown as never defragmented.
					if (statisticsDrive.Drive.ToUpperInvariant().Equals(item.Name[0].ToString(CultureInfo.CurrentUICulture).ToUpperInvariant()))
					{
						return statisticsDrive.LastDefragmentation;
					}
				}
			}
			
			return DateTime.MinValue;
		}

		private void LoadSystemDrivesList()
		{
			// A new collection replaces the old one on each load, so a failed drive query leaves
			// an empty list rather than the previous drives.
			Drives = new ObservableCollection<DefragmenterDriveItem>();

			var response = UtilsService.GetLocalDrives();
			if (response.Response == EResponse.Success && response.Drives != null)
			{
				var stats = DefragmenterService.GetStatistics();
				foreach (var item in response.Drives)
				{
					// Drives of any other type are left out.
					if (item.Type == UtilsGetDrivesType.UTILS_GET_DRIVES_TYPE_REMOVEABLE_MEDIA
					    || item.Type == UtilsGetDrivesType.UTILS_GET_DRIVES_TYPE_NORMAL)
					{
						var drive = NewDriveItem(item);
						drive.Checked = GetDriveChecked(item);
						drive.LastDefragmentation = GetDriveLastDefragmentation(item, stats);
						// The handler is attached after the default check state is set, so only
						// the stored-settings pass below raises CheckedChanged.
						drive.CheckedChanged += DriveItemCheckedChanged;
						Drives.Add(drive);
					}
				}

				// Stored values are applied after every drive is added and override the defaults
				// from GetDriveChecked.
				LoadDrivesChecked();
			}

			Update("Drives");
		}

		private void DriveItemCheckedChanged(DefragmenterDriveItem sender)
		{
			Update("AllSelected");
			AnalyzeCommand.UpdateCommand();
		}

		private void InitializeView()
		{
			LoadSystemDrivesList();
			AnalyzeCommand.UpdateCommand();
			Update("AllSelected");
		}

		private void FinalizeView()
		{
			Drives = null;
		}

		private void LoadDrivesChecked()
		{
			if (Drives == null)
			{
				return;
			}

			foreach (var drive in Drives)
			{
				// The key is the drive letter after "AnalyzeDrive", e.g. "AnalyzeDriveC"; the
				// computed state is passed as the default, so a drive with no stored value keeps
				// it.
				var result = SettingsService.GetValue(new SettingsGetArgs
				{
					Section = "Defragmenter",
					Key = string.Format("AnalyzeDrive{0}", drive.Letter),
					Default = drive.Checked ? "1" : "0"
				});
				// Any stored value other than "1" unchecks the drive.
				drive.Checked = result.Value == "1";
			}
		}

		private void SaveDrivesChecked()
		{
			if (Drives == null)
			{
				return;
			}

			foreach (var drive in Drives)
			{
				SettingsService.SetValue(new SettingsSetArgs
				{
					Section = "Defragmenter",
					Key = string.Format("AnalyzeDrive{0}", drive.Letter),
					Value = drive.Checked ? "1" : "0"
				});
			}
		}
	}
}
