/*
 * Backs the issues popup, which shows either the found-issues text or, once IsResultPopup is set
 * to true, the fixed-issues text in the same two lines. The issues summary is formatted on demand
 * from the count and size. The settings command records its click before closing, so the caller
 * can read the flag afterwards. The don't-show-again choice applies only to the result form.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using System.Windows.Media;
    using Dalrotia.Optimizer.Core.Common.Library;
    using Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel.Core;
    using Dalrotia.Optimizer.UI.Common;
    using Dalrotia.Optimizer.UI.Resources.Text;

    public class IssuesWindowViewModel : PopupBaseViewModel
    {
        private bool _isResultPopup;

        private List<PopupTextItem> _popupTextItems = new List<PopupTextItem>
        {
            CreateGlaringTextItem("GlaringText", Localization.IssuesDescriptionTitle),
            CreateNormalTextItem("SecondaryText", Localization.IssuesDescription),
        };

        protected override PopupDialogType GetPopupDialogType()
        {
            return PopupDialogType.IssuesPopup;
        }

        public string Name
        {
            get
            {
                return "IssuesPopup";
            }
        }

        public bool IsResultPopup
        {
            get
            {
                return this._isResultPopup;
            }

            set
            {
                this._isResultPopup = value;

                // Only a true value swaps the texts; setting false afterwards leaves the
                // fixed-issues texts in place.
                if (value)
                {
                    this._popupTextItems[0].Text = Localization.FixedIssuesDescriptionTitle;
                    this._popupTextItems[1].Text = Localization.FixedIssuesDescription;
                }
            }
        }

        public List<PopupTextItem> PopupTextItems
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
                return this.IsResultPopup ? Localization.FixedIssuesButtonText : Localization.IssuesButtonText;
            }
        }

        public string IssuesInfo
        {
            get
            {
                var issuesInfo = string.Format(Localization.IssuesInfo, this.IssuesCount, this.IssuesSize);
                // With a size of exactly "0", only the text before the first backslash is kept,
                // which drops the size part. Otherwise each literal backslash-n pair in the
                // resource becomes a Windows line break.
                if ("0".Equals(this.IssuesSize))
                {
                    return issuesInfo.Substring(0, issuesInfo.IndexOf('\\'));
                }

                return issuesInfo.Replace("\\n", "\r\n");
            }
        }

        // The popup's manager sets these after the window shows its view model: the issues text follows them.
        public long IssuesCount { get { return _issuesCount; } set { _issuesCount = value; Update("IssuesInfo"); } }

        public string IssuesSize { get { return _issuesSize; } set { _issuesSize = value; Update("IssuesInfo"); } }

        private long _issuesCount;
        private string _issuesSize;

        public bool GoToSettingIsClicked { get; set; }

        public object StrokeColor
        {
            get
            {
                // A new brush is built on each read, picking one of two fixed colours by
                // IsResultPopup.
                return this.IsResultPopup ? (SolidColorBrush)new BrushConverter().ConvertFrom("#FF49A803") :
                                            (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFE8809");
            }
        }

        /// <summary>
        /// Hides the base property: it reads false and ignores writes unless this is the result
        /// popup, so the found-issues form never stores the choice.
        /// </summary>
        public bool DontShowAgain
        {
            get
            {
                return this.IsResultPopup && base.DontShowAgain;
            }

            set
            {
                if (this.IsResultPopup)
                {
                    base.DontShowAgain = value;
                }
            }
        }

        public override bool ShowCheckBox
        {
            get
            {
                return false;
            }
        }

        public ICommand GoToSettingsCommand
        {
            get
            {
                return this.GetCommand("GoToSettings", () =>
                    {
                        // Set before closing, so code that reacts to the close already sees the
                        // settings request.
                        this.GoToSettingIsClicked = true;
                        this.DoCloseWindow();
                    });
            }
        }
    }
}
