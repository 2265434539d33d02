/*
 * Runs a modal message box whose result goes back to a caller that blocks. A caller first calls
 * one of the public Init overloads, which queue the button list onto the dispatcher and set the
 * text and icon properties at once. It then calls ShowDialog, which waits on a ManualResetEvent. A
 * button command or a CloseDialogMessage stores a MessageBoxResult and sets that event, and
 * ShowDialog then returns the stored value. DialogMessage broadcasts mark the span during which
 * the rest of the app is blocked.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using System.Linq;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Common.Messaging;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard.Controls;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using MessageBoxResult = Dalrotia.SystemSpeedup.UI.Common.MessageBoxResult;
using MessageBoxButton = Dalrotia.SystemSpeedup.UI.Common.MessageBoxButton;
using MessageBoxImage = Dalrotia.SystemSpeedup.UI.Common.MessageBoxImage;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
	public class MessageBoxDialogViewModel : ViewModel2
	{
		/// <summary>
		/// Exists only while ShowDialog is waiting; it is null before the first show and after each
		/// return.
		/// </summary>
		private ManualResetEvent _closeEvent;

		public object Texts { get { return Container.Resolve<Localization>(); } }

		/// <summary>
		/// Signals the waiting ShowDialog. If no dialog is waiting, the event is null and nothing
		/// happens. Any exception from Set is swallowed, so a late close after disposal does
		/// nothing.
		/// </summary>
		private void Close()
		{
			if (_closeEvent != null)
			{
				try
				{
					_closeEvent.Set();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Every exit path goes through here, so Result is stored before the waiting thread wakes
		/// and reads it.
		/// </summary>
		private void SetResultAndClose(MessageBoxResult result)
		{
			Result = result;
			Close();
		}

		public string Caption { get; set; }
		public string Text { get; set; }
		public string IconGlyph { get; set; }
		public string IconColor { get; set; }
		public bool DoNotShowAgainVisible { get; set; }
		public MessageBoxResult Result { get; set; }
		public bool DoNotShowAgain { get; set; }
		public object CustomContent { get; set; }
		public bool HasCustomContent { get; set; }
		public bool HasIcon { get; set; }
		public HorizontalAlignment HorizontalAlignment { get; set; }
		public TextAlignment TextAlignment { get; set; }


		public ObservableCollection<MessageBoxButtonInfo> _buttons = new ObservableCollection<MessageBoxButtonInfo>();
		public ObservableCollection<MessageBoxButtonInfo> Buttons
		{
			get { return _buttons; }
		}

		public ICommand OkCommand
		{
			get
			{
				return GetCommand("OkCommand", () =>
				{
					// The DoNotShowAgain result is returned only when the checkbox was shown and
					// also ticked. A stale ticked value on a dialog without the checkbox still
					// yields Ok.
					if (DoNotShowAgainVisible && DoNotShowAgain)
					{
						SetResultAndClose(MessageBoxResult.DoNotShowAgain);
					}
					else
					{
						SetResultAndClose(MessageBoxResult.Ok);
					}
				});
			}
		}

		public ICommand YesCommand
		{
			get
			{
				return GetCommand("YesCommand", () =>
				{
					SetResultAndClose(MessageBoxResult.Yes);
				});
			}
		}

		public ICommand NoCommand
		{
			get
			{
				return GetCommand("NoCommand", () =>
				{
					SetResultAndClose(MessageBoxResult.No);
				});
			}
		}

		public ICommand CancelCommand
		{
			get
			{
				return GetCommand("CancelCommand", () =>
				{
					SetResultAndClose(MessageBoxResult.Cancel);
				});
			}
		}

		/// <summary>
		/// Builds buttons from arbitrary titles. Each button's result is its index cast to
		/// MessageBoxResult, so the meaning of a click depends on how that enum's values are
		/// numbered.
		/// </summary>
		public void Init(string text, string[] buttonTitles, MessageBoxImage icon, uint highlightedInfo)
		{
			// The collection is bound to the UI, so it is changed on the dispatcher thread. This
			// work runs later than the synchronous Init call below.
			Container.Resolve<Dispatcher>().BeginInvoke(new Action(() =>
			{
				if (_buttons != null)
				{
					_buttons.Clear();
				}

				for (int iButton = 0; iButton < buttonTitles.Length; ++iButton)
				{
					// A copy is needed because the lambda would otherwise see the loop variable's
					// final value, buttonTitles.Length.
					int iLocal = iButton; // capture by value
					// Bit i of highlightedInfo chooses the white style for button i. For example,
					// 5 (binary 101) highlights buttons 0 and 2, and the others are transparent.
					// Buttons past index 31 cannot be highlighted reliably, because the shift
					// count wraps.
					_buttons.Add(new MessageBoxButtonInfo
					{
						AutomationId = buttonTitles[iButton],
						Command = GetCommand(buttonTitles[iButton], () => SetResultAndClose((MessageBoxResult)iLocal)),
						Content = buttonTitles[iButton],
						Style = Application.Current.FindResource((highlightedInfo & (1u << iButton)) > 0 ? "WhiteOptimizerButton" : "TransparentOptimizerButton"),
					});
				}
			}));

			Init(text, icon);
		}

		/// <summary>
		/// Maps a MessageBoxButton preset to its buttons, always in the order Ok, Yes, No, Cancel.
		/// For example, YesNoCancel gives a white Yes, a transparent No and a transparent Cancel.
		/// </summary>
		public void Init(string text, MessageBoxButton button, MessageBoxImage icon, object customContent = null)
		{
			Container.Resolve<Dispatcher>().BeginInvoke(new Action(() =>
			{
				if (_buttons != null)
				{
					_buttons.Clear();
				}

				if (button == MessageBoxButton.Ok
					|| button == MessageBoxButton.OkCancel
					|| button == MessageBoxButton.OkDontShowAgainCancel)
				{
					_buttons.Add(new MessageBoxButtonInfo
					{
						AutomationId = "btnOK",
						Command = OkCommand,
						Content = Localization.OK,
						Style = Application.Current.FindResource("WhiteOptimizerButton"),
					});
				}

				if (button == MessageBoxButton.YesNo
					|| button == MessageBoxButton.YesNoCancel)
				{
					_buttons.Add(new MessageBoxButtonInfo
					{
						AutomationId = "btnYes",
						Command = YesCommand,
						Content = Localization.Yes,
						Style = Application.Current.FindResource("WhiteOptimizerButton"),
					});

					_buttons.Add(new MessageBoxButtonInfo
					{
						AutomationId = "btnNo",
						Command = NoCommand,
						Content = Localization.No,
						Style = Application.Current.FindResource("TransparentOptimizerButton"),
					});
				}

				if (button == MessageBoxButton.OkCancel
					|| button == MessageBoxButton.OkDontShowAgainCancel
					|| button == MessageBoxButton.YesNoCancel)
				{
					_buttons.Add(new MessageBoxButtonInfo
					{
						AutomationId = "btnCancel",
						Command = CancelCommand,
						Content = Localization.Cancel,
						Style = Application.Current.FindResource("TransparentOptimizerButton"),
					});
				}
			}));

			// Set synchronously, so OkCommand sees the right value even if the dispatcher has not
			// built the buttons yet.
			DoNotShowAgainVisible = (button == MessageBoxButton.OkDontShowAgainCancel);
			Init(text, icon, customContent);
		}


		/// <summary>
		/// Resets the per-show state: Result defaults to Cancel until a command or a close message
		/// overwrites it. Caption is not set here and must be assigned by the caller.
		/// </summary>
		private void Init(string text, MessageBoxImage icon, object customContent = null)
		{
			Result = MessageBoxResult.Cancel;
			Text = text;
			DoNotShowAgain = false;
			IconColor = "#ff4ea4ff";
			CustomContent = customContent;
			HasCustomContent = CustomContent != null;
			HasIcon = true;

			switch (icon)
			{
				case MessageBoxImage.Error:
					IconGlyph = "\uE025";
					IconColor = "#FFf62f4b";
					break;
				case MessageBoxImage.Information:
					IconGlyph = "\uE086";
					IconColor = "#FF00aaff";
					break;
				case MessageBoxImage.Warning:
					IconGlyph = "\uE025";
					IconColor = "#FFFF8809";
					break;
				case MessageBoxImage.Question:
					IconGlyph = "\uE009";
					IconColor = "#FF00aaff";
					break;
				default:
					IconGlyph = string.Empty;
					HasIcon = false;
					break;
			}

			// Text is left-aligned next to an icon and centered when there is none. An unknown
			// MessageBoxImage value takes the no-icon path.
			HorizontalAlignment = HasIcon ? HorizontalAlignment.Left : HorizontalAlignment.Center;
			TextAlignment = HasIcon ? TextAlignment.Left : TextAlignment.Center;

			// The properties are plain auto-properties, so these explicit notifications are what
			// make the view pick up the new values.
			Update("Caption");
			Update("Text");
			Update("DoNotShowAgainVisible");
			Update("DoNotShowAgain");
			Update("IconGlyph");
			Update("IconColor");
			Update("HasCustomContent");
			Update("CustomContent");
			Update("HasIcon");
			Update("HorizontalAlignment");
			Update("TextAlignment");
		}

		/// <summary>
		/// Blocks the calling thread until a result is set. Calling it on the dispatcher thread
		/// would stall the queued button setup and the clicks that must set the event.
		/// </summary>
		public MessageBoxResult ShowDialog()
		{
			_closeEvent = new ManualResetEvent(false);
			Messenger.Default.Send(new DialogMessage { DialogIsOpen = true }); // blocks app from other user interaction

			_closeEvent.WaitOne();
			_closeEvent.Dispose();
			_closeEvent = null;

			Messenger.Default.Send(new DialogMessage { DialogIsOpen = false }); // releases app from other user interaction

			return Result;
		}

		protected override void OnContainerSet()
		{
			base.OnContainerSet();

			// Lets other code close the dialog with a chosen result without holding a reference to
			// it.
			Messenger.Default.Register<CloseDialogMessage>(this, HandleCloseDialogMessage);
		}

		private void HandleCloseDialogMessage(CloseDialogMessage msg)
		{
			SetResultAndClose(msg.Result);
		}
	}
}
