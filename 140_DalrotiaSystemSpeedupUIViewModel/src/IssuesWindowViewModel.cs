/*
 * Drives the system issues popup in two modes chosen by IsResultPopup: issues found, or issues
 * fixed. The texts, button caption, stroke color and the don't-show-again value depend on that
 * flag. GoToSettingsCommand closes the window and records that the settings route was taken.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    using Dalrotia.SystemSpeedup.UI.Common;
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using System.Windows.Media;
    using Utilities;

    public class IssuesWindowViewModel : PopupBaseViewModel
    {
        private bool _isResultPopup;

        /// <summary>
        /// An instance field, so each popup gets its own two items. Index 0 is the title and index
        /// 1 is the body, and IsResultPopup relies on that order.
        /// </summary>
        private List<UI.ViewModels.PopupTextItem> _popupTextItems =
            new List<PopupTextItem>
                {
                    PopupBaseViewModel.CreateGlaringTextItem("GlaringText", Resources.Text.Localization.IssuesDescriptionTitle),
                    PopupBaseViewModel.CreateNormalTextItem("SecondaryText", Resources.Text.Localization.IssuesDescription)
                };

        protected override PopupDialogType GetPopupDialogType()
        {
            return PopupDialogType.SystemIssues;
        }

        public string Name => "IssuesPopup";

        public bool IsResultPopup
        {
            get
            {
                return _isResultPopup;
            }
            set
            {
                _isResultPopup = value;
                // Only true rewrites the two texts. Setting false leaves the texts the items
                // already hold.
                if (value)
                {
                    _popupTextItems[0].Text = Resources.Text.Localization.FixedIssuesDescriptionTitle;
                    _popupTextItems[1].Text = Resources.Text.Localization.FixedIssuesDescription;
                }
            }
        }

        public List<PopupTextItem> PopupTextItems
        {
            get
            {
                return _popupTextItems;
            }
        }

        public string ActionButtonText
        {
            get
            {
                if (!IsResultPopup)
                {
                    return Resources.Text.Localization.IssuesButtonText;
                }

                return Resources.Text.Localization.FixedIssuesButtonText;
            }
        }

        public string IssuesInfo
        {
            get
            {
                // The format text holds a literal backslash followed by n. When the size is "0",
                // everything from the first backslash on is dropped, leaving only the count line.
                // Otherwise that two-character sequence becomes a real line break. If the text had
                // no backslash, IndexOf would give -1 and Substring would throw.
                var issuesInfo = string.Format(Resources.Text.Localization.IssuesInfo, IssuesCount, IssuesSize);
                if ("0".Equals(IssuesSize))
                {
                    return issuesInfo.Substring(0, issuesInfo.IndexOf('\\'));
                }

                return issuesInfo.Replace("\\n", "\r\n");
            }
        }

        public long IssuesCount { get; set; }

        public string IssuesSize { get; set; }

        public bool GoToSettingIsClicked { get; set; }

        public object StrokeColor
        {
            get
            {
                // A new brush is parsed on each read, with one fixed color for each mode.
                if (IsResultPopup)
                {
                    return (SolidColorBrush)new BrushConverter().ConvertFrom("#FF49A803");
                }

                return (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFE8809");
            }
        }

        /// <summary>
        /// Hides the base property with new, so code that holds this object as its base type still
        /// reads the base value. Here the value reads true only in result mode, and writes outside
        /// result mode are ignored.
        /// </summary>
        public new bool DontShowAgain
        {
            get
            {
                return this.IsResultPopup && base.DontShowAgain;
            }

            set
            {
                if (IsResultPopup)
                {
                    base.DontShowAgain = value;
                }
            }
        }

        public override bool ShowCheckBox => false;

        public ICommand GoToSettingsCommand
        {
            get
            {
                return GetCommand("GoToSettings", () =>
                {
                    // The flag is set before the window closes, so code that runs after closing
                    // can see that settings were asked for.
                    GoToSettingIsClicked = true;
                    DoCloseWindow();
                });
            }
        }
    }
}
