/*
 * Checkbox row with one extra choice stored under Setting1Key in the same Section. The checkbox
 * Value follows the "1"/"0" path of SettingsParameterCheckboxInfo, and the style stays Checkbox
 * because this constructor changes nothing. Setting1Index rereads the store on each get. Every
 * change of either the checkbox or the index writes both entries through SaveSetting. Setting1Text
 * splits a label around its input.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class SettingsParameterSilentModeInfo : SettingsParameterCheckboxInfo
    {
        #region Setting1Options
        public object Setting1Options { get; set; }

        public string Setting1Default { get; set; }

        public string Setting1Key { get; set; }
        #endregion

        #region Setting1TextBefore
        public string Setting1TextBefore { get; private set; }
        #endregion

        #region Setting1TextAfter
        public string Setting1TextAfter { get; private set; }
        #endregion

        #region Constructor

        public SettingsParameterSilentModeInfo(IUnityContainer container) : base(container)
        { }

        #endregion

        protected override void SaveSetting()
        {
            // The checkbox entry is written first, then the index under Setting1Key.
            base.SaveSetting();
            if (SettingsService != null)
            {
                SettingsService.SetValue(new SettingsSetArgs() { Section = (string)Section, Key = Setting1Key, Value = _setting1Index.ToString() });
            }
        }

        /// <summary>
        /// Reads any key of the Section without IgnoreCache; with no service, editValue stays as
        /// passed.
        /// </summary>
        private void ReadSetting(string editKey, ref string editValue, string editDefault)
        {
            if (SettingsService != null)
            {
                var resp = SettingsService.GetValue(new SettingsGetArgs() { Section = (string)Section, Key = editKey, Default = editDefault });
                editValue = resp.Value;
            }
        }

        #region Setting1Index

        private int _setting1Index;

        public int Setting1Index
        {
            get
            {
                var editActionValue = "";
                ReadSetting(Setting1Key, ref(editActionValue), Setting1Default);
                _setting1Index = Convert.ToInt32(editActionValue);
                // Stored values above 1 are shown as 0, so a stored "2" reads as index 0; negative
                // values pass through.
                if (_setting1Index > 1)
                {
                    _setting1Index = 0;
                }
                return _setting1Index;
            }
            set
            {
                // The getter refreshes _setting1Index from the store, so this compares against the
                // last stored index.
                if (value != _setting1Index)
                {
                    _setting1Index = value;
                    SaveSetting();
                    Update("Setting1Index");
                }
            }
        }
        #endregion

        public override void Reload()
        {
            base.Reload();
            // base.Reload rereads and announces the checkbox; announcing Setting1Index makes
            // bindings reread it from the store.
            Update("Setting1Index");
        }

        #region Setting1Text
        public string Setting1Text
        {
            set
            {
                // Splits at the first "[]": the text before goes to Setting1TextBefore and the
                // text after to Setting1TextAfter, both trimmed; without "[]" everything goes
                // before.
                var open = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
                if (open < 0)
                {
                    Setting1TextBefore = value;
                    Setting1TextAfter = "";
                }
                else
                {
                    Setting1TextBefore = value.Remove(open).Trim();
                    Setting1TextAfter = value.Substring(open + 2).Trim();
                }
            }
        }
        #endregion
    }
}
