/*
 * Holds the state for a message box window. Init fills in the caption, the text, which buttons
 * show and the icon; each button command stores a MessageBoxResult and then signals the view to
 * close through DoClose. Init must run before the window is shown, because the properties raise no
 * change notice on their own and Init announces them all at its end. Result starts as Cancel, so a
 * window closed without a button keeps that value.
 */
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using System;
using System.Windows.Input;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class StandaloneMessageBoxDialogViewModel : ViewModel2
    {
        private bool? _doClose;

        #region Properties
        public object Texts => Container.Resolve<Localization>();

        public string Caption { get; set; }
        public string Text { get; set; }
        public string IconGlyph { get; set; }
        public string IconColor { get; set; }
        public bool OkVisible { get; set; }
        public bool YesVisible { get; set; }
        public bool NoVisible { get; set; }
        public bool CancelVisible { get; set; }
        public bool DoNotShowAgainVisible { get; set; }

        public MessageBoxResult Result { get; set; }
        public bool DoNotShowAgain { get; set; }
        #endregion

        public ICommand OkCommand => GetCommand("OkCommand", () =>
        {
            // The checkbox state is used only in the OkCancelDoNotShow layout; in every other
            // layout OK is returned.
            if (DoNotShowAgainVisible && DoNotShowAgain)
            {
                SetResultAndClose(MessageBoxResult.DoNotShowAgain);
            }
            else
            {
                SetResultAndClose(MessageBoxResult.OK);
            }
        });

        public ICommand YesCommand => GetCommand("YesCommand", () => SetResultAndClose(MessageBoxResult.Yes));

        public ICommand NoCommand => GetCommand("NoCommand", () => SetResultAndClose(MessageBoxResult.No));

        public ICommand CancelCommand => GetCommand("CancelCommand", () => SetResultAndClose(MessageBoxResult.Cancel));

        #region Utility functions (non-UI)
        public bool? DoClose
        {
            get { return _doClose; }
            set
            {
                _doClose = value;
                Update("DoClose");
            }
        }

        /// <summary>
        /// Setting the property to true notifies the view. Clearing the field afterwards without a
        /// notice means the next Close again moves the value from null to true, so the view is
        /// notified again.
        /// </summary>
        private void Close()
        {
            // Trigger closing of window.
            DoClose = true;

            // Reset value without raising a change notification.
            _doClose = null;
        }

        private void SetResultAndClose(MessageBoxResult result)
        {
            Result = result;
            Close();
        }

        public void Init(string caption, string text, MessageBoxButton button, MessageBoxImage icon)
        {
            Result = MessageBoxResult.Cancel;

            Caption = caption;
            Text = text;
            DoNotShowAgain = false;

            // For example, OkCancelDoNotShow shows OK and the checkbox but no Cancel, and
            // YesNoCancel shows Yes, No and Cancel.
            OkVisible = button == MessageBoxButton.OK || button == MessageBoxButton.OKCancel || button == MessageBoxButton.OkCancelDoNotShow;
            YesVisible = button == MessageBoxButton.YesNoCancel || button == MessageBoxButton.YesNo;
            NoVisible = button == MessageBoxButton.YesNoCancel || button == MessageBoxButton.YesNo;
            CancelVisible = button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel;
            DoNotShowAgainVisible = button == MessageBoxButton.OkCancelDoNotShow;

            // Error and Warning share one glyph with different colors, while Information and
            // Question share both glyph and color; any other icon gets an empty glyph.
            switch (icon)
            {
                case MessageBoxImage.Error:
                    {
                        IconGlyph = "\uE025";
                        IconColor = "#FFf62f4b";
                        break;
                    }

                case MessageBoxImage.Information:
                    {
                        IconGlyph = "\uE009";
                        IconColor = "#FF00aaff";
                        break;
                    }

                case MessageBoxImage.Warning:
                    {
                        IconGlyph = "\uE025";
                        IconColor = "#FFFF8809";
                        break;
                    }

                case MessageBoxImage.Question:
                    {
                        IconGlyph = "\uE009";
                        IconColor = "#FF00aaff";
                        break;
                    }

                default:
                    {
                        IconGlyph = String.Empty;
                        IconColor = "#FFFFFFFF";
                        break;
                    }
            }

            // Announces each display property set above, since the auto-properties raise nothing
            // when they are assigned.
            Update("Caption");
            Update("Text");
            Update("OkVisible");
            Update("YesVisible");
            Update("NoVisible");
            Update("CancelVisible");
            Update("DoNotShowAgainVisible");
            Update("IconGlyph");
            Update("IconColor");
        }

        #endregion Utility functions (non-UI)
    }
}
