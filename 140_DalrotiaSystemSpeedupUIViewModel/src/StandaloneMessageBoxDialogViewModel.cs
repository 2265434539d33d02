using System.Windows.Input;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Standalone MessageBox Dialog ViewModel
    /// </summary>
    public class StandaloneMessageBoxDialogViewModel : ViewModel2
    {
        /// <summary>
        /// Nullable so the field can return to null after a close request.
        /// </summary>
        private bool? _doClose;

        /// <summary>
        /// Get texts resources 
        /// </summary>
        public object Texts
        {
            get { return this.Container.Resolve<Localization>(); }
        }

        /// <summary>
        /// Get close request for dialog
        /// </summary>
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
        /// Close
        /// </summary>
        private void Close()
        {
            // Notifies the view with true, then clears the field without notifying. A later Close
            // on the same instance sets true and notifies again.
            DoClose = true;
            _doClose = null;
        }

        private void SetResultAndClose(MessageBoxResult result)
        {
            // Result is set before Close so it is already in place when the view reacts to
            // DoClose.
            Result = result;
            Close();
        }

        #region properties

        /// <summary>Get or set caption</summary>
        public string Caption { get; set; }

        /// <summary>Get or set text</summary>
        public string Text { get; set; }

        /// <summary>Get or set icon glyph</summary>
        public string IconGlyph { get; set; }

        /// <summary>Get or set icon color</summary>
        public string IconColor { get; set; }

        /// <summary>Get or set ok visibility</summary>
        public bool OkVisible { get; set; }

        /// <summary>Get or set yes visibility</summary>
        public bool YesVisible { get; set; }

        /// <summary>Get or set no visibility</summary>
        public bool NoVisible { get; set; }

        /// <summary>Get or set cancel visibility</summary>
        public bool CancelVisible { get; set; }

        /// <summary>Get or set do not show again visibility</summary>
        public bool DoNotShowAgainVisible { get; set; }

        /// <summary>Get or set result</summary>
        public MessageBoxResult Result { get; set; }

        /// <summary>Get or set do not show again</summary>
        public bool DoNotShowAgain { get; set; }
        #endregion

        #region Commands

        /// <summary>
        /// Get ok request command
        /// </summary>
        public ICommand OkCommand
        {
            get { return base.GetCommand("OkCommand", () =>
            {
                // The do-not-show-again choice counts only when its checkbox is visible, which
                // happens only with OkDoNotShowAgain. Otherwise OK reports Ok.
                if (DoNotShowAgainVisible && DoNotShowAgain)
                    SetResultAndClose(MessageBoxResult.DoNotShowAgain);
                else
                    SetResultAndClose(MessageBoxResult.Ok);
            }); }
        }

        /// <summary>
        /// Get yes answer command
        /// </summary>
        public ICommand YesCommand
        {
            get { return base.GetCommand("YesCommand", () => SetResultAndClose(MessageBoxResult.Yes)); }
        }

        /// <summary>
        /// Get no answer command
        /// </summary>
        public ICommand NoCommand
        {
            get { return base.GetCommand("NoCommand", () => SetResultAndClose(MessageBoxResult.No)); }
        }

        /// <summary>
        /// Get cancel asnwer command
        /// </summary>
        public ICommand CancelCommand
        {
            get { return base.GetCommand("CancelCommand", () => SetResultAndClose(MessageBoxResult.Cancel)); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes the dialog window
        /// </summary>
        /// <param name="caption">Caption</param>
        /// <param name="text">Display text</param>
        /// <param name="button">Button configuration</param>
        /// <param name="icon">Icon type</param>
        public void Init(string caption, string text, MessageBoxButton button, MessageBoxImage icon)
        {
            // Defaults to Cancel so a dialog closed without any button reports Cancel.
            Result = MessageBoxResult.Cancel;
            Caption = caption;
            Text = text;
            DoNotShowAgain = false;

            // Each flag lists the button sets that show that button. For example, YesNoCancel
            // shows Yes, No and Cancel, while Ok shows only OK.
            OkVisible = button == MessageBoxButton.Ok || button == MessageBoxButton.OkCancel || button == MessageBoxButton.OkDoNotShowAgain;
            YesVisible = button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel;
            NoVisible = button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel;
            CancelVisible = button == MessageBoxButton.OkCancel || button == MessageBoxButton.YesNoCancel;
            DoNotShowAgainVisible = button == MessageBoxButton.OkDoNotShowAgain;

            // Error and Warning share a glyph and differ only by color. Information and Question
            // share both glyph and color. Any other value shows no glyph.
            switch (icon)
            {
                case MessageBoxImage.Error:
                    IconGlyph = "\uE025";
                    IconColor = "#FFf62f4b";
                    break;
                case MessageBoxImage.Information:
                    IconGlyph = "\uE009";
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
                    IconColor = "#FFFFFFFF";
                    break;
            }
            // The properties are auto-implemented and raise nothing when set, so Init notifies
            // each bound one after setting all of them.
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
        #endregion
    }
}
