/*
 * Drives a modal message box that callers fill through one of the Init overloads and then open
 * with ShowDialog. ShowDialog blocks the calling thread on a ManualResetEvent until a button
 * command or a CloseDialogMessage stores a result and signals the event. Opening and closing are
 * announced to the view through DialogMessage on the default messenger. The buttons are exposed as
 * a list of MessageBoxButtonInfo, each carrying a caption, command, automation id and style. Both
 * public Init overloads append buttons and then fall through to the private Init, which resets the
 * result and options, picks the icon and alignment, and raises change notifications.
 */
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Common.Messaging;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Input;
using MessageBoxButton = Dalrotia.Optimizer.UI.Common.MessageBoxButton;
using MessageBoxImage = Dalrotia.Optimizer.UI.Common.MessageBoxImage;
using MessageBoxResult = Dalrotia.Optimizer.UI.Common.MessageBoxResult;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class MessageBoxDialogViewModel : ViewModel2
    {
        /// <summary>
        /// The event exists only while ShowDialog is waiting. Close checks it for null, so a result
        /// set outside a dialog is simply stored.
        /// </summary>
        private ManualResetEvent _closeEvent = null;
        /// <summary>
        /// Buttons returns this same list and Init only adds to it, so calling Init twice on one
        /// instance shows both sets of buttons.
        /// </summary>
        public List<MessageBoxButtonInfo> _buttons = new List<MessageBoxButtonInfo>();

        public MessageBoxDialogViewModel()
        {
            
        }

        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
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
        public List<MessageBoxButtonInfo> Buttons { get {return _buttons;} }

        public ICommand OkCommand
        {
            get
            {
                return GetCommand("OkCommand", () =>
                {
                    // The do-not-show-again choice counts only when the checkbox was visible,
                    // which only the OKWithDoNotShowAgain button set enables. A ticked box in any
                    // other case still yields plain OK.
                    if (DoNotShowAgainVisible && DoNotShowAgain)
                    {
                        SetResultAndClose(MessageBoxResult.OKDoNotShowAgain);
                    }
                    else
                    {
                        SetResultAndClose(MessageBoxResult.OK);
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
        /// Init data for e.g. specific access points (use button titles for init)
        /// </summary>
        public void Init(string text, string[] buttonTitles, MessageBoxImage icon, uint highlightedInfo)
        {
            // Each title gets a button whose result is its own index cast to MessageBoxResult, so
            // callers learn which title was clicked by its position. With titles {"Retry","Skip"},
            // clicking Skip returns result value 1. Bit i of highlightedInfo gives button i the
            // white style, and a clear bit gives it the transparent one. For example,
            // highlightedInfo 5 (binary 101) highlights the first and third buttons.
            for (int i = 0; i < buttonTitles.Length; i++)
            {
                // The loop variable is copied so that each lambda captures its own index, not the
                // value left after the loop ends.
                int iLocal = i;

                // Customizable buttons
                Buttons.Add(new MessageBoxButtonInfo()
                {
                    AutomationId = buttonTitles[i],
                    Command = GetCommand(buttonTitles[i], () =>
                    {
                        SetResultAndClose((MessageBoxResult)iLocal);
                    }),
                    Content = buttonTitles[i],
                    Style = (((highlightedInfo & (1 << i)) > 0) ? Application.Current.FindResource("WhiteOptimizerButton") : Application.Current.FindResource("TransparentOptimizerButton")) as Style
                });
            }

            // This resolves to the private Init with no custom content. Custom-titled dialogs
            // therefore never carry custom content, and DoNotShowAgainVisible keeps its current
            // value.
            Init(text, icon);
        }

        /// <summary>
        /// Init data
        /// </summary>
        public void Init(string text, MessageBoxButton button, MessageBoxImage icon, object customContent = null)
        {
            // The three checks build the standard sets in the display order OK, Yes, No, Cancel.
            // OKCancel gives OK then Cancel, YesNoCancel gives Yes, No, Cancel, and a button value
            // that matches none of them adds no buttons.
            if (button == MessageBoxButton.OKCancel || button == MessageBoxButton.OK || button == MessageBoxButton.OKWithDoNotShowAgain)
            {
                Buttons.Add(new MessageBoxButtonInfo()
                {
                    AutomationId = "btnOK",
                    Command = OkCommand,
                    Content = Localization.OK,
                    Style = Application.Current.FindResource("WhiteOptimizerButton") as Style
                });
            }

            if (button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel)
            {
                Buttons.Add(new MessageBoxButtonInfo()
                {
                    AutomationId = "btnYes",
                    Command = YesCommand,
                    Content = Localization.Yes,
                    Style = Application.Current.FindResource("WhiteOptimizerButton") as Style
                });

                Buttons.Add(new MessageBoxButtonInfo()
                {
                    AutomationId = "btnNo",
                    Command = NoCommand,
                    Content = Localization.No,
                    Style = Application.Current.FindResource("TransparentOptimizerButton") as Style
                });
            }

            if (button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel)
            {
                Buttons.Add(new MessageBoxButtonInfo()
                {
                    AutomationId = "btnCancel",
                    Command = CancelCommand,
                    Content = Localization.Cancel,
                    Style = Application.Current.FindResource("TransparentOptimizerButton") as Style
                });
            }

            // OkCommand reads this flag when clicked and returns OKDoNotShowAgain only while it is
            // true.
            DoNotShowAgainVisible = button == MessageBoxButton.OKWithDoNotShowAgain;

            Init(text, icon, customContent);
        }

        private void Init(string text, MessageBoxImage icon, object customContent = null)
        {
            // Resetting to Cancel stops a reused instance from reporting the previous dialog's
            // answer when Result is read before any click.
            Result = MessageBoxResult.Cancel;
            Text = text;
            DoNotShowAgain = false;
            // This colour is only a fallback. Every listed icon overwrites it, so it stays only
            // when the icon falls to the default branch.
            IconColor = "#ff4ea4ff"; // default: info

            CustomContent = customContent;
            HasCustomContent = CustomContent != null;

            HasIcon = true;
            switch (icon)
            {
                case MessageBoxImage.Error:
                    IconGlyph = "\xe025"; // exclamation mark
                    IconColor = "#FFf62f4b";
                    break;
                case MessageBoxImage.Information:
                    IconGlyph = "\xe009"; // i mark
                    IconColor = "#FF00aaff";
                    break;
                case MessageBoxImage.Warning:
                    IconGlyph = "\xe025";
                    IconColor = "#FFFF8809";
                    break;
                case MessageBoxImage.Question:
                    IconGlyph = "\xe009";
                    IconColor = "#FF00aaff";
                    break;
                // Any icon value not listed hides the icon, and the lines below then centre the
                // text instead of aligning it left.
                default:
                    IconGlyph = "";
                    HasIcon = false;
                    break;
            }

            HorizontalAlignment = HasIcon ? HorizontalAlignment.Left : HorizontalAlignment.Center;
            TextAlignment = HasIcon ? TextAlignment.Left : TextAlignment.Center;

            // The properties are plain auto-properties, so the view sees the new values only
            // through these notifications. Buttons gets no notification here.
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
        /// Show the dialog modal and wait for user input
        /// </summary>
        public MessageBoxResult ShowDialog()
        {
            // A fresh unsignalled event is created for each call. WaitOne blocks this thread until
            // SetResultAndClose signals the event from a command or a CloseDialogMessage.
            _closeEvent = new ManualResetEvent(false);
            // open the dialog
            Messenger.Default.Send(new DialogMessage() { DialogIsOpen = true });

            _closeEvent.WaitOne();

            // close the dialog
            _closeEvent.Dispose();
            // The field is cleared after disposal so that later Close calls find null and do
            // nothing, instead of touching a disposed event.
            _closeEvent = null;
            Messenger.Default.Send(new DialogMessage() { DialogIsOpen = false });
            return Result;
        }

        /// <summary>
        /// Once the container is set, every CloseDialogMessage on the default messenger closes this
        /// dialog with the result that message carries.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // subscribe for messages
            Messenger.Default.Register<CloseDialogMessage>(this, HandleCloseDialogMessage);
        }

        private void HandleCloseDialogMessage(CloseDialogMessage msg)
        {
            SetResultAndClose(msg.Result);
        }

        private void Close()
        {
            // The null check and the empty catch let Close be called without raising an error when
            // no dialog is waiting or the event was already disposed.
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

        private void SetResultAndClose(MessageBoxResult result)
        {
            // The result is stored before the signal, so ShowDialog, which returns Result right
            // after waking, reads the new value.
            Result = result;
            Close();
        }
    }
}
