/*
 * Backs a custom message box. Init fills the caption, text, button visibility and icon from the
 * requested button set and image. Each command records which button was pressed and requests
 * closing through DoClose. An optional do-not-show-again checkbox writes its state straight into
 * the General settings section under the key passed to Init. Result starts as Cancel until a
 * command sets it.
 */
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Dalrotia.GameBooster.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    public class MessageBoxDialogViewModel : ViewModel
    {
        [Dependency]
        public ISettingsService SettingsService { get; set; }

        public object Texts
        {
            get { return Container.Resolve<Dalrotia.GameBooster.UI.Resources.Text.Localization>(); }
        }

        #region Properties

        #region DoClose
        /// <summary>
        /// Set to true to ask the view to close; Close clears it right after.
        /// </summary>
        private Nullable<Boolean> _doClose;
        public Nullable<Boolean> DoClose
        {
            get { return _doClose; }
            set
            {
                _doClose = value;
                Update("DoClose");
            }
        }
        #endregion //DoClose

        #region SetKey
        public String SetKey { get; set; }
        #endregion //SetKey

        #region SetDefault
        public bool SetDefault { get; set; }
        #endregion //SetDefault

        #region ShowNotAgain
        /// <summary>
        /// The inverse of SetDefault. Checking the box stores "0" under SetKey and unchecking it
        /// stores "1", each time it is toggled. SetDefault is flipped to match, so a setDefault of
        /// "1" in Init makes the box start unchecked.
        /// </summary>
        public bool ShowNotAgain
        {
            get
            {
                return !SetDefault;
            }
            set
            {
                if (value)
                {
                    SettingsService.SetValue(new SettingsSetArgs
                    {
                        Key = SetKey,
                        Section = SettingsSections.General,
                        Value = "0"
                    });
                }
                else
                {
                    SettingsService.SetValue(new SettingsSetArgs
                    {
                        Key = SetKey,
                        Section = SettingsSections.General,
                        Value = "1"
                    });
                }

                SetDefault = !value;
            }
        }
        #endregion ShowNotAgain

        #region ShowAgainVisible
        public bool ShowAgainVisible { get; set; }
        #endregion //ShowAgainVisible

        #region Caption
        public String Caption { get; set; }
        #endregion //Caption

        #region Text
        public String Text { get; set; }
        #endregion //Text

        #region IconGlyph
        public String IconGlyph { get; set; }
        #endregion //IconGlyph

        #region IconColor
        public String IconColor { get; set; }
        #endregion //IconColor

        #region Visibility
        public Boolean OkVisible { get; set; }
        public Boolean YesVisible { get; set; }
        public Boolean NoVisible { get; set; }
        public Boolean CancelVisible { get; set; }
        #endregion //Visibility

        #region Result
        public MessageBoxResult Result { get; set; }
        #endregion //Result

        #endregion //Properties

        #region Commands
        public ICommand OkCommand
        {
            get { return GetCommand("OkCommand", () => { SetResultAndClose(MessageBoxResult.Ok); }); }
        }

        public ICommand YesCommand
        {
            get { return GetCommand("YesCommand", () => { SetResultAndClose(MessageBoxResult.Yes); }); }
        }

        public ICommand NoCommand
        {
            get { return GetCommand("NoCommand", () => { SetResultAndClose(MessageBoxResult.No); }); }
        }

        public ICommand CancelCommand
        {
            get { return GetCommand("CancelCommand", () => { SetResultAndClose(MessageBoxResult.Cancel); }); }
        }
        #endregion //Commands

        #region Methods
        /// <summary>
        /// setDefault is only compared against "1". A null or any other value makes SetDefault
        /// false, so the checkbox starts checked.
        /// </summary>
        public void Init(string caption, string text, MessageBoxButton button, MessageBoxImage icon, string setKey = null, string setDefault = null, bool chkShowAgain = false)
        {
            SetKey = setKey;
            SetDefault = (setDefault == "1") ? true : false;
            ShowAgainVisible = chkShowAgain;
            Result = MessageBoxResult.Cancel;

            Caption = caption;
            Text = text;

            // Sets which buttons are visible. YesNoCancel shows Yes, No and Cancel; CancelOk shows
            // Ok and Cancel; YesNo shows Yes and No; any value outside the four listed shows none
            // of them.
            OkVisible = button == MessageBoxButton.Ok || button == MessageBoxButton.CancelOk;
            YesVisible = button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel;
            NoVisible = button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel;
            CancelVisible = button == MessageBoxButton.CancelOk || button == MessageBoxButton.YesNoCancel;

            // Error and Warning share a glyph but differ in color, while Information and Question
            // share both. Any other image gets an empty glyph and the default color.
            switch (icon)
            {
                case MessageBoxImage.Error:
                    IconGlyph = "\xe025";
                    IconColor = "#FFCE1C1C";
                    break;
                case MessageBoxImage.Information:
                    IconGlyph = "\xe009";
                    IconColor = "#FF2370F3";
                    break;
                case MessageBoxImage.Warning:
                    IconGlyph = "\xe025";
                    IconColor = "#FFFE8809";
                    break;
                case MessageBoxImage.Question:
                    IconGlyph = "\xe009";
                    IconColor = "#FF2370F3";
                    break;
                default:
                    IconGlyph = String.Empty;
                    IconColor = "#FFFFFFFF";
                    break;
            }

            // The properties above are plain auto-properties, so Init raises their change
            // notifications itself. ShowNotAgain is included because it derives from SetDefault.
            Update("Caption");
            Update("Text");
            Update("OkVisible");
            Update("YesVisible");
            Update("NoVisible");
            Update("CancelVisible");
            Update("IconGlyph");
            Update("IconColor");
            Update("ShowAgainVisible");
            Update("ShowNotAgain");
        }

        /// <summary>
        /// Raises a DoClose change with true, then clears the field directly, bypassing the setter.
        /// No second notification follows, and the property reads null afterwards.
        /// </summary>
        private void Close()
        {
            DoClose = true;
            _doClose = null;
        }

        /// <summary>
        /// Result is set before closing, so anything reacting to DoClose already sees the chosen
        /// button.
        /// </summary>
        private void SetResultAndClose(MessageBoxResult result)
        {
            Result = result;
            Close();

        }
        #endregion //Methods
    }
}
