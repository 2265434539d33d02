/*
 * Adds a numeric edit field to a checkbox setting. The edit value lives under its own key,
 * EditKey, in the same section, read lazily and written through SettingsService. FullTitle splits
 * one header text into the parts before and after the edit field.
 */
using Dalrotia.GameBooster.Core.Contracts;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.Common
{
    public class SettingsParameterCheckboxEditInfo : SettingsParameterCheckboxInfo
    {
        /// <summary>
        /// The title string that will be shown after the Edit UI element 
        /// </summary>
        public object TitleAfter { get; set; }

        /// <summary>
        /// The default value that should be shown in the Edit UI element
        /// </summary>
        public object EditDefault { get; set; }

        /// <summary>
        /// Registry key 
        /// </summary>
        public object EditKey { get; set; }

        public SettingsParameterCheckboxEditInfo(IUnityContainer container)
            : base(container)
        {
            Style = SettingsParameterStyle.CheckBoxEdit;
        }

        /// <summary>
        /// Returns null for text that is not an integer. That null makes the next EditValue read
        /// reload the stored value, so "abc" reverts to the saved number.
        /// </summary>
        private object ValidateValue(object value)
        {
            int result;
            if (!int.TryParse(value.ToString(), out result))
                return null;
            return value;
        }

        /// <summary>
        /// The checkbox value is saved first. If the edit text is blank, the stored edit value is
        /// reread and pushed back through EditValue instead of being written.
        /// </summary>
        protected override void SaveSetting()
        {
            base.SaveSetting();
            if (string.IsNullOrWhiteSpace(EditValue.ToString()))
            {
                ReadSetting();
                EditValue = _editValue;
                return;
            }

            if (SettingsService != null)
            {
                SettingsService.SetValue(new SettingsSetArgs()
                    {
                        Section = (string)Section,
                        Key = (string)EditKey,
                        Value = EditValue.ToString()
                    });
            }
        }

        /// <summary>
        /// Each read refreshes both the checkbox value and the edit value. EditDefault must be
        /// non-null, because its ToString result is the fallback.
        /// </summary>
        protected override void ReadSetting()
        {
            base.ReadSetting();
            if (SettingsService != null)
            {
                var result = SettingsService.GetValue(new SettingsGetArgs()
                    {
                        Section = (string)Section,
                        Key = (string)EditKey,
                        Default = EditDefault.ToString()
                    });
                _editValue = result.Value;
            }
        }
        private object _editValue;
        public object EditValue
        {
            get
            {
                if (_editValue == null)
                {
                    ReadSetting();
                }
                return _editValue;
            }
            // Changes are ignored until a value has been read, while the field is still null, and
            // when the new value is the same object. An accepted value is validated, saved and
            // then announced to bindings.
            set
            {
                if (value != _editValue && _editValue != null)
                {
                    _editValue = ValidateValue(value);
                    SaveSetting();
                    Update("EditValue");
                }
            }
        }
        /// <summary>
        /// The full text of the header title. It needs to have the [] separator 
        /// and the string that would go before the Edit UI element 
        /// </summary>
        public string FullTitle
        {
            // For example, "Limit to [] MB" sets Title "Limit to" and TitleAfter "MB". Text
            // without "[]" becomes the whole Title with an empty TitleAfter.
            set
            {
                var Separator = "[]";
                var Edit = value.IndexOf(Separator, System.StringComparison.CurrentCultureIgnoreCase);
                if (Edit < 0)
                {
                    Title = value;
                    TitleAfter = "";
                    return;
                }
                Title = value.Remove(Edit).Trim();

                TitleAfter = value.Substring(Edit + 2).Trim();
            }
        }

        /// <summary>
        /// Also notifies EditValue, so the edit field is re-read alongside the base value.
        /// </summary>
        public override void Reload()
        {
            base.Reload();
            Update("EditValue");
        }
    }
}
