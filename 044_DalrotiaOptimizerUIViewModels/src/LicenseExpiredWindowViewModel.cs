/*
 * Supplies the fixed popup type, name and texts for a license-expired popup built on the shared
 * popup base, with the setting panel hidden.
 */
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class LicenseExpiredWindowViewModel : PopupBaseViewModel
    {
        protected override PopupDialogType GetPopupDialogType()
        {
            return PopupDialogType.LicenseExpiredPopup;
        }

        public string Name
        {
            get { return "LicenseExpiredPopup"; }
        }

        public override bool ShowSettingPanel { get { return false; } }

        public bool Cleaned { get; set; }

        public string CleanedText
        {
            get
            {
                // Cleaned chooses between the cleaned and the found wording. IssuesSize and the
                // other texts below are plain properties that the caller fills.
                if (Cleaned)
                {
                    return Localization.PopupCleaned;
                }
                return Localization.PopupFound;
            }
        }

        public string IssuesSize { get; set; }
        public string WarningText { get; set; }
        public string Description { get; set; }
        public string ActionButtonText { get; set; }
    }
}
