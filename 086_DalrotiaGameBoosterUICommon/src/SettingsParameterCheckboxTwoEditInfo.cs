using Dalrotia.GameBooster.Core.Contracts;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.Common
{
    /// <summary>
    /// Checkbox with two number fields, stored under EditKey1 and EditKey2 in the same section.
    /// Both keys are written together.
    /// </summary>
    public class SettingsParameterCheckboxTwoEditInfo : SettingsParameterCheckboxInfo
    {
        /// <summary>
        /// The title string that will be shown after the second Edit UI element 
        /// </summary>
        public string TitleAfter { get; set; }

        /// <summary>
        /// The title string that will be shown between the two Edit UI elements 
        /// </summary>
        public string TitleBetween { get; set; }

        /// <summary>
        /// The default value that should be shown in the first Edit UI element
        /// </summary>
        public string EditDefault1 { get; set; }

        /// <summary>
        /// Registry key for the first Edit UI element
        /// </summary>
        public string EditKey1 { get; set; }


        /// <summary>
        /// The default value that should be shown in the second Edit UI element
        /// </summary>
        public string EditDefault2 { get; set; }

        /// <summary>
        /// Registry key for the second Edit UI element
        /// </summary>
        public string EditKey2 { get; set; }

        public SettingsParameterCheckboxTwoEditInfo(IUnityContainer container)
            : base(container)
        {
            Style = SettingsParameterStyle.CheckBoxEdit;
        }

        private string ValidateValue(string value)
        {
            int result;
            // int.TryParse fails on null, blank or "5.5", so each of these becomes null.
            if (!int.TryParse(value, out result))
                return null;
            return value;
        }

        protected override void SaveSetting()
        {
            base.SaveSetting();
            // A blank first field is reloaded from storage and nothing is written. Assigning it
            // back is a no-op because the strings are equal.
            if (string.IsNullOrWhiteSpace(EditValue1))
            {
                ReadSetting(EditKey1, ref _editValue1, EditDefault1);
                EditValue1 = _editValue1;
                return;
            }

            if (string.IsNullOrWhiteSpace(EditValue2))
            {
                ReadSetting();
                EditValue2 = _editValue2;
                return;
            }

            if (SettingsService != null)
            {
                // Both keys are written whenever either field changes. EditValue2 is read through
                // its getter, which loads it from storage if it has not been read yet.
                SettingsService.SetValue(new SettingsSetArgs()
                {
                    Section = (string)Section,
                    Key = EditKey1,
                    Value = EditValue1
                });
                SettingsService.SetValue(new SettingsSetArgs()
                {
                    Section = (string)Section,
                    Key = EditKey2,
                    Value = EditValue2
                });
            }
        }
        private void ReadSetting(string editKey, ref string editValue, string editDefault)
        {
            if (SettingsService != null)
            {
                var result = SettingsService.GetValue(new SettingsGetArgs()
                {
                    Section = (string)Section,
                    Key = editKey,
                    Default = editDefault
                });
                editValue = result.Value;
            }
        }
        private string _editValue1;
        public string EditValue1
        {
            get
            {
                if (_editValue1 == null)
                {
                    ReadSetting(EditKey1, ref _editValue1, EditDefault1);
                }
                return _editValue1;
            }
            set
            {
                // Nothing is saved until a first read has filled _editValue1.
                if (value != _editValue1 && _editValue1 != null)
                {
                    // Invalid text becomes null, so the EditValue1 read in SaveSetting reloads the
                    // stored value and writes it back. The field reverts.
                    _editValue1 = ValidateValue(value);
                    SaveSetting();
                    Update("EditValue1");
                }
            }
        }
        private string _editValue2;
        public string EditValue2
        {
            get
            {
                if (_editValue2 == null)
                {
                    ReadSetting(EditKey2, ref _editValue2, EditDefault2);
                }
                return _editValue2;
            }
            set
            {
                if (value != _editValue2 && _editValue2 != null)
                {
                    _editValue2 = ValidateValue(value);
                    SaveSetting();
                    Update("EditValue2");
                }
            }
        }
        /// <summary>
        /// The full text of the header title. It needs to have the [] separator before the string 
        /// that would go between the two Edit UI elements and a second separator between 
        /// that string and the one that should go after the second Edit UI element 
        /// </summary>
        public string FullTitle
        {
            set
            {
                var Separator = "[]";
                // "Every [] sec for [] min" gives Title "Every", TitleBetween " sec for " and
                // TitleAfter "min".
                var Edit1 = value.IndexOf(Separator, System.StringComparison.CurrentCultureIgnoreCase);
                if (Edit1 < 0)
                {
                    // Only Title is set here. TitleBetween and TitleAfter keep whatever they held
                    // before.
                    Title = value;
                    return;
                }
                Title = value.Remove(Edit1).Trim();

                // The search starts past the first separator, so the same "[]" is not found twice.
                var Edit2 = value.IndexOf(Separator, Edit1 + 2, System.StringComparison.CurrentCultureIgnoreCase);
                if (Edit2 < 0)
                {
                    TitleAfter = value.Substring(Edit1 + 2).Trim();
                    return;
                }
                // Not trimmed, so TitleBetween keeps its surrounding spaces, unlike Title and
                // TitleAfter.
                TitleBetween = value.Substring(Edit1 + 2, Edit2 - Edit1 - 2);
                TitleAfter = value.Substring(Edit2 + 2).Trim();
            }
        }

        public override void Reload()
        {
            base.Reload();
            Update("EditValue1");
            Update("EditValue2");
        }
    }
}
