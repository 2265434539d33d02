/*
 * Numeric edit row: before saving, a value whose text is not an int becomes null, so the base
 * SaveSetting reads the stored value back and writes that instead. For example, "abc" with "30"
 * stored saves "30". FullTitle splits a title around the input box.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class SettingsParameterEditInfo : SettingsParameterInfo
    {
        public SettingsParameterEditInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.Edit;
        }

        public object TitleAfter { get; set; }

        private object ValidateValue(object value)
        {
            int n;
            return !int.TryParse(value.ToString(), out n) ? null : value;
        }

        protected override void SaveSetting()
        {
            _value = ValidateValue(_value);
            base.SaveSetting();
        }

        public string FullTitle
        {
            set
            {
                // Only the first "[]" splits the text; "Keep [] days" gives Title "Keep" and
                // TitleAfter "days".
                var open = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
                if (open < 0)
                {
                    Title = value;
                    TitleAfter = "";
                }
                else
                {
                    Title = value.Remove(open).Trim();
                    TitleAfter = value.Substring(open + 2).Trim();
                }
            }
        }
    }
}
