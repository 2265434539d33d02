/*
 * Drives the countdown popup shown before a restart. It holds three text lines: a description, a
 * status line and a timer line. Setting SecondsLeft rewrites the status and timer lines. The
 * action button is labelled Cancel, and the settings panel is hidden.
 */
using System.Collections.Generic;
using System.Windows;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Microsoft.Practices.Prism.Commands;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
	public class RestartsWindowViewModel : PopupBaseViewModel
	{
		private int _secondsLeft;
		private int _numberOfRestarts;
		private bool _animated;

		protected override PopupDialogType GetPopupDialogType()
		{
			return PopupDialogType.Restarts;
		}

		public string Name
		{
			get { return "RestartsPopup"; }
		}

		public List<PopupTextItem> PopupTextItems { get { return _popupTextItems; } }

		/// <summary>
		/// All three lines start in the normal style. The constructor runs after this initializer
		/// and restyles item 0 as a primary-color description and item 2 as a bold timer with a top
		/// gap of 20.
		/// </summary>
		private List<PopupTextItem> _popupTextItems = new List<PopupTextItem>(
			new[]
			{
				CreateNormalTextItem("GlaringText", Localization.RestartsPopupDescription),
				CreateNormalTextItem("NormalText", ""),
				CreateNormalTextItem("TimerText", ""),
			});

		public RestartsWindowViewModel()
		{
			_popupTextItems[0].Margin = new Thickness(0, 0, 0, 0);
			_popupTextItems[0].Foreground = Application.Current.FindResource("PrimaryBrush");
			_popupTextItems[2].Margin = new Thickness(0, 20, 0, 0);
			_popupTextItems[2].Foreground = _popupTextItems[0].Foreground;
			_popupTextItems[2].FontFamily = Application.Current.FindResource("BoldFontFamily");
		}

		public string ActionButtonText { get { return Localization.Cancel; } }

		public override bool ShowSettingPanel {
			get 
			{
				return false;
			}
		}

		public bool Animated
		{
			get { return _animated; }
			set 
			{ 
				_animated = value;
				Update("Animated");
			}
		}

		public string RestartText { get { return Localization.RestartsLeft; } }

		/// <summary>
		/// For example, setting it to 5 sets the status line to the "restarts in" text once, while
		/// it is still empty, and sets the timer line to the count format with 5. A negative value
		/// switches the status line to the "restart soon" text and leaves the timer line at its
		/// last count.
		/// </summary>
		public int SecondsLeft 
		{
			get { return _secondsLeft; }
			set 
			{ 
				_secondsLeft = value;

				if (_secondsLeft >= 0)
				{
					if (string.IsNullOrEmpty(PopupTextItems[1].Text))
					{
						_popupTextItems[1].Text = Localization.RestartsPopupRestartsIn;
					}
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
			get { return _numberOfRestarts; }
			set 
			{ 
				_numberOfRestarts = value;
				Update("NumberOfRestarts");
			}
		}

	}
}
