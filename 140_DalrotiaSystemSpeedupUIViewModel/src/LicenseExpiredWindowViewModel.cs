/*
 * Drives the license-expired popup. It returns PopupDialogType.LicenseExpired to the base class,
 * which uses that value for analytics, the don't-show-again process and closing. It also hides the
 * settings panel and exposes plain settable strings that the caller fills for binding.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Expression.Interactivity.Core;
using Microsoft.Practices.Prism.Commands;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
	public class LicenseExpiredWindowViewModel : PopupBaseViewModel
	{
		protected override PopupDialogType GetPopupDialogType()
		{
			return PopupDialogType.LicenseExpired;
		}

		public string Name
		{
			get { return "LicenseExpiredPopup"; }
		}

		public override bool ShowSettingPanel 
		{ 
			get
			{
				return false;
			}
		}

		public bool Cleaned { get; set; }

		public string CleanedText
		{
			get
			{
				// Cleaned is an auto-property, so changing it does not by itself refresh
				// CleanedText in a bound view.
				return Cleaned ? Localization.PopupCleaned : Localization.PopupFound;
			}
		}

		public string IssuesSize { get; set; }

        public string WarningText { get; set; }

		public string Description { get; set;  }

		public string ActionButtonText { get; set;  }

		public LicenseExpiredWindowViewModel()
		{
		}
	}
}
