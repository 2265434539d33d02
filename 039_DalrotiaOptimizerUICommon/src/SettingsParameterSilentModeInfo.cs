/*
 * Adds one persisted index to the checkbox setting, stored under Setting1Key in the same section,
 * plus a label split around a "[]" placeholder for the view. The index getter always rereads the
 * store, and the setter saves the checkbox value together with the index before notifying.
 */
using System;

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>
    /// Represents a settings parameter of this style.
    /// </summary>
    public class SettingsParameterSilentModeInfo : SettingsParameterCheckboxInfo
    {
        public object Setting1Options { get; set; }

        public string Setting1Default { get; set; }

        public string Setting1Key { get; set; }

        public string Setting1TextBefore { get; private set; }

        public string Setting1TextAfter { get; private set; }

        private int _setting1Index;

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public SettingsParameterSilentModeInfo(Microsoft.Practices.Unity.IUnityContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Saves the setting value.
        /// </summary>
        protected override void SaveSetting()
        {
            base.SaveSetting();

            if (SettingsService != null)
            {
                // Written after the base checkbox value, and only when a settings service is
                // available.
                SettingsService.SetValue(new Core.Services.Interface.SettingsSetArgs() { Section = (string)Section, Key = Setting1Key, Value = _setting1Index.ToString() });
            }
        }

        private void ReadSetting(string editKey, ref string editValue, string editDefault)
        {
            if (SettingsService != null)
            {
                editValue = SettingsService.GetValue(new Core.Services.Interface.SettingsGetArgs() { Section = (string)Section, Key=editKey, Default = editDefault }).Value;
            }  
        }

        /// <summary>
        /// GUI update friendly property.
        /// </summary>
        public int Setting1Index
        {
            get
            {
                string val = "";
                ReadSetting(Setting1Key, ref val, Setting1Default);

                _setting1Index = Convert.ToInt32(val);
                // Only 0 and 1 are kept; any larger stored value, such as 2, is shown as 0, while
                // negative values pass through unchanged.
                if (_setting1Index > (1))
                {
                    _setting1Index = 0;
                }
                return _setting1Index;
            }
            set
            {
                // Compared against the last value read by the getter, so setting the same index
                // again neither saves nor notifies.
                if (value != _setting1Index)
                {
                    _setting1Index = value;
    
                    SaveSetting();

                    Update("Setting1Index");
                }
            }
        }

        public string Setting1Text
        {
            set
            {
                // Splits at the first "[]": "Stay quiet for [] hours" gives "Stay quiet for" and
                // "hours".
                int index = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
                if (index < 0)
                {
                    Setting1TextBefore = value;
                    Setting1TextAfter = "";
                }
                else
                {
                    Setting1TextBefore = value.Remove(index).Trim();
                    Setting1TextAfter = value.Substring(index + 2).Trim();
                }
            }
        }



        /// <summary>
        /// Called by settingsView after OnLoad event to update the states (UI and properties).
        /// </summary>
        public override void Reload()
        {
            // The base reload runs first, then the notification makes the view reread the index
            // from the store.
            base.Reload();

            Update("Setting1Index");
        }
    }
}
