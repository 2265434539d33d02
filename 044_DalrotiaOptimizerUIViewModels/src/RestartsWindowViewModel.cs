/*
 * Feeds a restart countdown popup built on the shared popup base. Three text items show a
 * description, a status line and a seconds count, and setting SecondsLeft rewrites the last two.
 * Animated and NumberOfRestarts raise change notifications, while SecondsLeft edits the items'
 * Text instead of notifying its own name.
 */
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using System.Collections.Generic;
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class RestartsWindowViewModel : PopupBaseViewModel
    {
        private int _secondsLeft;
        private int _numberOfRestarts;
        private bool _animated;

        protected override PopupDialogType GetPopupDialogType()
        {
            return PopupDialogType.RestartsPopup;
        }

        public string Name
        {
            get { return "RestartsPopup"; }
        }

        public List<PopupTextItem> PopupTextItems { get { return _popupTextItems; } }

        /// <summary>
        /// Field initializers run before the constructor body, so the three items already exist
        /// when the constructor styles items 0 and 2. The fixed indexes used below rely on this
        /// order.
        /// </summary>
        private List<PopupTextItem> _popupTextItems = new List<PopupTextItem>()
        {
            CreateNormalTextItem("GlaringText", Localization.RestartsPopupDescription),
            CreateNormalTextItem("NormalText", ""),
            CreateNormalTextItem("TimerText", ""),
        };

        public RestartsWindowViewModel()
        {
            _popupTextItems[0].Margin = new Thickness(0, 0, 0, 0);
            _popupTextItems[0].Foreground = Application.Current.FindResource("PrimaryBrush");

            _popupTextItems[2].Margin = new Thickness(0, 20, 0, 0);
            // The timer line reuses the description's brush and adds the bold font, while the
            // middle line keeps its defaults.
            _popupTextItems[2].Foreground = _popupTextItems[0].Foreground;
            _popupTextItems[2].FontFamily = Application.Current.FindResource("BoldFontFamily");
        }

        public string ActionButtonText
        {
            get { return Localization.Cancel; }
        }

        public override bool ShowSettingPanel { get { return false; } }

        public bool Animated
        {
            get
            {
                return _animated;
            }
            set
            {
                _animated = value;
                Update("Animated");
            }
        }

        public string RestartText
        {
            get { return Localization.RestartsLeft; }
        }

        public int SecondsLeft
        {
            get
            {
                return _secondsLeft;
            }
            set
            {
                _secondsLeft = value;
                // A value of 0 or more writes the formatted count, so 12 yields
                // RestartsPopupSecondsCount formatted with 12. It also fills the status line with
                // the restarts-in wording, but only while that line is empty. A negative value
                // switches the status line to the restart-soon wording and leaves the last count
                // in place. After that, later non-negative values do not bring back the
                // restarts-in wording, because the line is no longer empty.
                if (_secondsLeft >= 0)
                {
                    if ( string.IsNullOrEmpty(PopupTextItems[1].Text) )
                        _popupTextItems[1].Text = Localization.RestartsPopupRestartsIn;
                    _popupTextItems[2].Text = string.Format(Localization.RestartsPopupSecondsCount, SecondsLeft);
                }
                else
                {
                    _popupTextItems[1].Text = Localization.RestartsPopupRestartSoon;
                }
            }
        }

        public int NumberOfRestarts
        {
            get
            {
                return _numberOfRestarts;
            }
            set
            {
                _numberOfRestarts = value;
                Update("NumberOfRestarts");
            }
        }
    }
}
