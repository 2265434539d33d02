/*
 * Shows the drives from a defragmenter analysis, lets the user check some of them and start
 * optimization, and keeps two defragmenter options in the settings service. The drive list is
 * filled only when an analyze results message arrives through the messenger subscription. Commands
 * then either send a details or optimize message and switch pages, or raise an upgrade prompt.
 * Hiding the view clears the list, so a new results message is needed before drives show again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools {
	public class DefragmenterDefragDrivesViewModel : DefragmenterBaseViewModel, IViewModelEvents {
		/// <summary>
		/// The Drives list is filled only through this subscription, so it must be registered
		/// before analysis results are sent.
		/// </summary>
		protected override void OnContainerSet() {
			Messenger.Default.Register<DefragmenterAnalyzeResultsMessage>(this, OnDefragmenterAnalyzeResultsMessage);
		}

		// IViewModelEvents

		public bool OnShowView() {
			InitializeView();

			return true;
		}

		public void OnHideView() {
			FinalizeView();
		}

		public bool ShowProBadge {
			get {
				// A nonzero Available shows the badge, and DefragCommand then opens the upgrade
				// prompt instead of optimizing.
				return LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.FileSystemDefrag }).Available != 0;
			}
		}

		public ICommand BackCommand {
			get {
				return GetCommand("BackCommand"
					, () => {
						Log.Verbose(Dalrotia.Optimizer.Common.Tools.LogModule.SpeedupUI, "<Defragmenter> Received defrag back command");
						MixpanelHelper.SendClickEvent(MixpanelService, "defragmenter defrag back");
						ShowPage("DefragmenterSelectDrives");
					}
				);
			}
		}

		public ICommand DetailsCommand {
			get {
				return GetCommand<DefragmenterDriveItem>("DetailsCommand"
					, drive => {
						// A null parameter, or a list cleared by FinalizeView, makes the command
						// do nothing.
						if (drive == null || Drives == null)
							return;

						MixpanelHelper.SendClickEvent(MixpanelService, "defragmenter details");

						// The details page receives every drive converted to drive information,
						// plus the letter of the clicked one.
						var dis = Drives.ToList().Select(d => d.ToDriveInformation()).ToList();

						SendMessage("DefragmenterDetails", new ShowDefragmenterDetailsMessage { Drive = drive.Letter, Drives = dis });
						ShowPage("DefragmenterDetails");
					}
				);
			}
		}

		public ICommand ProBadgeCommand {
			get {
				return GetCommand<object>("ProBadgeCommand"
					, obj => {
						Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.Defragmenter, OriginDetail = ShowUpgradeNowMessageOriginDetail.Advanced } );
					}
				);
			}
		}

		public ICommand DefragCommand {
			get {
				return GetCommand("DefragCommand"
					, () => {
						Log.Verbose(Dalrotia.Optimizer.Common.Tools.LogModule.SpeedupUI, "<Defragmenter> Received defrag command");

						if (ShowProBadge) {
							Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.Defragmenter, OriginDetail = ShowUpgradeNowMessageOriginDetail.Advanced } );
							return;
						}
						// If less than 100 MB is free, a warning is shown and the command stops
						// before any click event is sent.
						if (!MemoryUsage.Available(MemoryUsage.OneHundredMegabyte)) {
							MemoryUsage.ShowLowMemoryWarning(Container, "defrag optimize");
							return;
						}

						MixpanelHelper.SendClickEvent(MixpanelService, "defragmenter optimize");

						// Check if there is a request running, except Defragmenter
						var respOptions = DefragmenterService.GetStatus();
						// Busy blocks only when another requester owns the service; a busy run
						// started by the Defragmenter itself falls through to a new optimize
						// request. The message box runs as a task, so the command returns at once.
						if (respOptions.Response == EResponse.Busy && respOptions.Requester != DefragRequester.Defragmenter) {
							TaskFactory.Start("ShowDefragmenterIsRunningText",
								() => MessageBox.Show(CustomTextHelper.GetDefragmenterIsRunningText(respOptions.Requester), MessageBoxButton.OK, MessageBoxImage.Warning, false)
								, null
							);

							return;
						}
	
						// Unchecked items and items lettered '?' are dropped; with C, D and '?'
						// checked, only C and D are sent.
						var drvsToOptimize = Drives.Where(drive => drive.Checked && drive.Letter != '?').Select(drive => drive.ToDriveInformation()).ToList();

						SendMessage("DefragmenterOptimize", new StartDefragmenterOptimizeMessage { Drives = drvsToOptimize } );
						ShowPage("DefragmenterOptimize");
					},
					() => {
						// CanExecute counts any checked item, including one lettered '?', so the
						// list sent on can still be empty.
						return (Drives != null) && Drives.Any(drive => drive.Checked);
					}
				);
			}
		}

		// SERVICE

		private List<UtilsGetDrivesResponseItem> GetAnalyzedDrives(DefragmenterAnalyzeResultsMessage msg) {
			return GetSystemDrivesList(UtilsService).Where(sd => !string.IsNullOrWhiteSpace(sd.Name) && msg.Drives.Any(dd => dd.Letter.ToString().ToUpper().Equals(sd.Name[0].ToString().ToUpper()))).ToList();
		}

		public bool SkipLowFragmentationSSD {
			get {
				// Falls back to true when the setting is missing, unreadable or not OK.
				return GetSetting("SkipLowFragmentationSSD", true);
			}
			set {
				// Stored as "True" or "False" by bool.ToString, which GetSetting parses back with
				// Convert.ToBoolean.
				SettingsService.SetValue(new SettingsSetArgs { Section = "Defragmenter", Key = "SkipLowFragmentationSSD", Value = value.ToString() });
			}
		}

		public bool OptimizeFileLocations {
			get {
				return GetSetting("OptimizeFileLocations", true);
			}
			set {
				SettingsService.SetValue(new SettingsSetArgs { Section = "Defragmenter", Key = "OptimizeFileLocations", Value = value.ToString() });
			}
		}

		private bool GetSetting(string key, bool defaultValue) {
			try {
				// A null response, a non-OK response or a parse exception all end in returning
				// defaultValue.
				var respSettings = SettingsService.GetValue(new SettingsGetArgs { Section = "Defragmenter", Key = key, Default = defaultValue.ToString() });
				if (respSettings != null && respSettings.Response == EResponse.OK) {
					return Convert.ToBoolean(respSettings.Value);
				}
			}
			catch(Exception ex) {
				Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.Monomyth, "Unknown error getting disk profile: " + ex.Message);
			}

			return defaultValue;
		}

		// PRIVATE

		private void OnDefragmenterAnalyzeResultsMessage(DefragmenterAnalyzeResultsMessage msg) {
			Log.Verbose(Dalrotia.Optimizer.Common.Tools.LogModule.SpeedupUI, "<Defragmenter> Received analyze results message");

			if (msg != null) {
				Log.Verbose(Dalrotia.Optimizer.Common.Tools.LogModule.SpeedupUI, "<Defragmenter> Getting all system drives for which an analyze results are existing");
				
				// Each message builds a fresh collection, so earlier items are replaced rather
				// than merged.
				Drives = new System.Collections.ObjectModel.ObservableCollection<DefragmenterDriveItem>();

				foreach (var di in msg.Drives) {
					var drvinfo = DefragmenterDriveItem.FromDriveInformation(di);
					// Each item is wired so that checking it refreshes AllSelected and the
					// DefragCommand state.
					drvinfo.CheckedChanged += DriveItemCheckedChanged;
					drvinfo.DetailsCommand = DetailsCommand;
					Drives.Add(drvinfo);
				}
	
				// Bindings are notified once, after the whole collection is filled.
				Update("Drives");
			}
		}

		private void DriveItemCheckedChanged(DefragmenterDriveItem sender) {
			Update("AllSelected");
			DefragCommand.UpdateCommand();
		}

		private void InitializeView() {
			// Only logs; the view is still shown with no drives.
			if (Drives == null)
				Log.Warning(Dalrotia.Optimizer.Common.Tools.LogModule.SpeedupUI, "<Defragmenter> Defrag no drives");

			DefragCommand.UpdateCommand();
			Update("AllSelected");
		}

		private void FinalizeView() {
			// After this, DetailsCommand does nothing and DefragCommand cannot execute until new
			// results arrive.
			Drives = null;
		}
	}
}
