/*
 * Drives the boot-time popup, building its text lines from the measured boot time and from whether
 * the user has already improved it. A single normal line starts out empty. Setting CurrentTime
 * rewrites the description line. Setting IsImproved to true puts a highlighted headline in front,
 * which moves the description to index 1. The action button text and the settings panel flip on
 * IsImproved.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
    using System.Collections.ObjectModel;
    using Dalrotia.Optimizer.Core.Common.Library;
    using Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel;
    using Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel.Core;
    using Dalrotia.Optimizer.UI.Common;
    using Dalrotia.Optimizer.UI.Resources.Text;

    public class BootTimeWindowViewModel : PopupBaseViewModel
    {
        private uint _bootTime;

        private bool _isImproved;

        private ObservableCollection<PopupTextItem> _popupTextItems = new ObservableCollection<PopupTextItem>
                                                                          {
                                                                              CreateNormalTextItem("NormalText", ""),
                                                                          };

        protected override PopupDialogType GetPopupDialogType()
        {
            return PopupDialogType.BootTimePopup;
        }

        public string Name
        {
            get
            {
                return "BootTimePopup";
            }
        }

        private string GetDescription()
        {
            if (!IsImproved)
            {
                return string.Format(Localization.BootTimeDescription, CurrentTime);
            }

            // The values are cast to long before subtracting, so a current time above the last
            // unoptimized one gives a negative gain instead of wrapping the uint. For example, 60
            // and 45 give 15, which passes the threshold; 60 and 52 give 8, and the description is
            // left empty.
            var improvement = (long)LastNotOptimizedTime - CurrentTime;
            if (improvement >= 10)
            {
                return string.Format(Localization.BootTimeUltraBootEndAdv, improvement);
            }

            return string.Empty;
        }

        public ObservableCollection<PopupTextItem> PopupTextItems
        {
            get
            {
                return this._popupTextItems;
            }
        }

        public string ActionButtonText
        {
            get
            {
                return this.IsImproved ? Localization.OK : Localization.Improve;
            }
        }

        public override bool ShowSettingPanel
        {
            get
            {
                return !this.IsImproved;
            }
        }

        public bool ValueExists { get; set; }

        public uint CurrentTime
        {
            get
            {
                return this._bootTime;
            }

            set
            {
                this._bootTime = value;
                // Writes to the description line wherever it sits: index 1 once IsImproved has
                // inserted the headline, index 0 before that.
                this._popupTextItems[this._popupTextItems.Count > 1 ? 1 : 0].Text = this.GetDescription();
                this.ValueExists = true;
                this.Update("CurrentTime");
            }
        }

        // if the user improved the boot time or not
        public bool IsImproved
        {
            get
            {
                return this._isImproved;
            }

            set
            {
                this._isImproved = value;

                if (this._isImproved)
                {
                    // The headline and description both read LastNotOptimizedTime and CurrentTime
                    // through GetDescription, so those must be set before this flag to get the
                    // right text. Each true assignment inserts another headline at the front.
                    this._popupTextItems.Insert(0, CreateGlaringTextItem("GlaringText", ""));
                    this._popupTextItems[0].Text = Localization.BootTimeUltraBootEnd;
                    this._popupTextItems[1].Text = this.GetDescription();
                }

                this.ActionButtonMixpanel = !value;
            }
        }

        public uint LastOptimizedTime { get; set; }

        public uint MinTime { get; set; }

        public uint MaxTime { get; set; }

        public bool Optimized { get; set; }

        public uint LastNotOptimizedTime { get; set; }

        public int BaseWidth
        {
            get
            {
                // The width steps with the size of the unoptimized time: below 100 gives 40, and
                // 100 or more gives 60.
                return this.LastNotOptimizedTime < 100 ? 40 : 60;
            }
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            this.NotifyMixpanelFeatureUsed(FeatureUsedFeature.PopupPromotion);
        }
    }
}
