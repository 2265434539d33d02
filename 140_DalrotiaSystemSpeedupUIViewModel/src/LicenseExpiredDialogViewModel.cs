/*
 * A view model for a license-expired dialog that stays empty until the messenger delivers an
 * UpdateExpiredValuesMessage. It stores that message's license and statistics, then passes each
 * dependent property name to Update. Title and Text choose trial or paid strings from the stored
 * license type, and the counters read the stored statistics, returning zero before any message.
 * BuyNow records a click event and opens the buy page. ActivateNow and the close command forward
 * to the main window view model, resolved by name from the container only when it is registered.
 */
using System;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
	public class LicenseExpiredDialogViewModel : ViewModel
	{
		private LicenseResponse _licenseState;
		private StatisticsGetTotalResponse _totalStats;

		[Dependency]
		public ILicenseService LicenseService { get; set; }
		[Dependency]
		public ISettingsService SettingsService { get; set; }
		[Dependency]
		public IMixpanelService MixpanelService { get; set; }
		[Dependency]
		public IStatisticsService StatisticsService { get; set; }

		public object Texts { get { return Container.Resolve (typeof (Localization)); } }
		protected override void OnContainerSet ()
		{
			// The handler is registered only once the container is set, so messages sent earlier
			// do not reach this instance.
			Messenger.Default.Register<UpdateExpiredValuesMessage> (this, UpdateValues);
		}

		private void UpdateValues (UpdateExpiredValuesMessage msg)
		{
			_licenseState = msg.License;
			_totalStats = msg.Statistics;

			// Each name listed here must match a property below whose value depends on the stored
			// license or statistics.
			Update ("Title");
			Update ("Text");
			Update ("JunkFilesDeleted");
			Update ("RegistrySolved");
			Update ("IssuesSolved");
		}

		/// <summary>
		/// Returns an empty string until a license has arrived. Both Trial and Trialpreavira count
		/// as trial, and every other license type gets the paid text.
		/// </summary>
		private string ChooseRightText (string trial, string paid)
		{
			if (_licenseState == null)
				return string.Empty;

			if (_licenseState.LicenseTyp == LicenseType.Trial || _licenseState.LicenseTyp == LicenseType.Trialpreavira)
				return trial;
			return paid;
		}

		public ICommand BuyNow
		{
			get
			{
				return GetCommand(
					"BuyNow",
					() =>
					{
						MixpanelService.SendClickEvent (new MixpanelSendEventArgs () { Section = "buynow" });
						ProductUrl.OpenBuyUrl (LicenseService, SettingsService);
					});
			}
		}

		public ICommand ActivateNow
		{
			get
			{
				return GetCommand(
					"ActivateNow",
					() =>
					{
						// Nothing happens if no view model is registered under this name.
						// Otherwise the expired dialog is closed first and the license dialog
						// opened second, each only if its command can execute.
						if (Container.IsRegistered <object> ("MainWindowViewModel")) 
						{
							var mainWindowViewModel = Container.Resolve<MainWindowViewModel> ("MainWindowViewModel");
							if (mainWindowViewModel.CloseExpiredDialogCommand.CanExecute (null))
							{
								mainWindowViewModel.CloseExpiredDialogCommand.Execute (null);
							}
							if (mainWindowViewModel.OpenLicenseDialog.CanExecute (null))
							{
								mainWindowViewModel.OpenLicenseDialog.Execute (null);
							}
						}
					});
			}
		}

		public string Title
		{
			get { return ChooseRightText (UI.Resources.Text.Localization.LicenseExpiredTrialTitle, Resources.Text.Localization.LicenseExpiredPaidTitle); }
		}

		public string Text
		{
			get { return ChooseRightText (UI.Resources.Text.Localization.LicenseExpiredTrialText, Resources.Text.Localization.LicenseExpiredPaidText); }
		}

		public UInt64 JunkFilesDeleted
		{
			get
			{
				if (_totalStats == null) return 0;
				return (UInt64)_totalStats.JunkPrivacyDataRemoved;
			}
		}

		public Int64 RegistrySolved
		{
			get
			{
				if (_totalStats == null) return 0;
				return _totalStats.RegistryIssuesSolved;
			}
		}

		public Int64 IssuesSolved
		{
			get
			{
				if (_totalStats == null) return 0;
				return _totalStats.JunkPrivacyIssuesRemoved;
			}
		}

		public ICommand CloseExpiredDialogCommand
		{
			get
			{
				return GetCommand(
					"CloseExpiredDialogCommand",
					() =>
					{
						// Uses the same guarded lookup as ActivateNow, but performs only the close
						// step.
						if (Container.IsRegistered <object> ("MainWindowViewModel"))
						{
							var mainWindowViewModel = Container.Resolve<MainWindowViewModel> ("MainWindowViewModel");
							if (mainWindowViewModel.CloseExpiredDialogCommand.CanExecute (null))
							{
								mainWindowViewModel.CloseExpiredDialogCommand.Execute (null);
							}
						}
					});
			}
		}
	}
}
