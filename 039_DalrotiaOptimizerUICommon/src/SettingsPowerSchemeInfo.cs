using System;
using System.Collections.ObjectModel;

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>
    /// Used to group profile key and name.
    /// </summary>
    public class SettingsPowerSchemeProfileInfo
    {
        /// <summary>
        /// Shows as combo item.
        /// </summary>
        public object Name;

        /// <summary>
        /// Gets a profile saturated key.
        /// </summary>
        public object Key;

        /// <summary>
        /// Shows as combo item.
        /// </summary>
        /// <returns>The friendly name of the setting.</returns>
        public override string ToString()
        {
            // Name must hold a string; any other type throws InvalidCastException.
            return (string)Name;
        }
    }
    
    /// <summary>
    /// Represents a power scheme profile selector.
    /// </summary>
    public class SettingsPowerSchemeSelectorInfo : SettingsParameterSelectorInfo
    {
        /// <summary>
        /// Profile checkboxes that are reloaded when the active profile changes.
        /// </summary>
        public ObservableCollection<SettingsParameterInfo> ProfileCheckboxes = new ObservableCollection<SettingsParameterInfo>();

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public SettingsPowerSchemeSelectorInfo(Microsoft.Practices.Unity.IUnityContainer container)
            : base(container)
        {
            Section = "";
            Key = "";
            Value = 0;
            Default = 0;
        }

        /// <summary>
        /// Saves the setting value.
        /// </summary>
        protected override void SaveSetting()
        {
        }

        /// <summary>
        /// Reads the serring value.
        /// </summary>
        protected override void ReadSetting()
        {
            // The selector stores no setting of its own; only the selected index is kept in
            // memory.
            if (_value == null)
            {
                _value = Default;
            }
        }

        /// <summary>
        /// Called after ActiveItem property was changed.
        /// </summary>
        protected override void OnActiveItemChanged()
        {
            // Each checkbox re-reads its value under the newly selected profile's section.
            foreach (SettingsParameterInfo profileCheckbox in ProfileCheckboxes)
            {
                profileCheckbox.Reload();
            }
        }

        /// <summary>
        /// Returns the profile saturated key.
        /// </summary>
        public string ProfileName()
        {
            // _value must be a boxed int and Items an ObservableCollection of
            // SettingsPowerSchemeProfileInfo, or the casts throw.
            int index = (int)_value;
            ObservableCollection<SettingsPowerSchemeProfileInfo> items = (ObservableCollection<SettingsPowerSchemeProfileInfo>)Items;
            if (index >= 0 && index < items.Count)
            {
                // Example: Key "Power" and profile key "Balanced" give "Power\Balanced".
                return Key + @"\" + items[index].Key;
            }
            else
            {
                // An index outside the list falls back to the BatteryBoostMode section.
                return Key + @"\" + "BatteryBoostMode";
            }
        }
    }

    /// <summary>
    /// Represents a checkbox setting of a power scheme profile.
    /// </summary>
    public class SettingsPowerSchemeCheckboxInfo : SettingsParameterCheckboxInfo
    {
        private object _selector;

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public SettingsPowerSchemeCheckboxInfo(Microsoft.Practices.Unity.IUnityContainer container)
            : base(container)
        {
            Section = "";
            Default = false;
        }

        /// <summary>
        /// Saves the setting value.
        /// </summary>
        protected override void SaveSetting()
        {
            // The section is recomputed on every save so the value goes to the currently selected
            // profile. Selector must be set first.
            Section = ((SettingsPowerSchemeSelectorInfo)_selector).ProfileName();
            // The stored value is the negation of the shown one. It is flipped for the write and
            // flipped back after it, so the in-memory value keeps its shown meaning.
            _value = (!(bool)_value);   // Note: add inverse because of registry logic.

            base.SaveSetting();

            _value = (!(bool)_value);   // Note: add inverse because of registry logic.
        }

        /// <summary>
        /// Reads the serring value.
        /// </summary>
        protected override void ReadSetting()
        {
            Section = ((SettingsPowerSchemeSelectorInfo)_selector).ProfileName();

            base.ReadSetting();

            // This flips the stored value back into its shown meaning; it pairs with the inversion
            // in SaveSetting.
            _value = (!(bool)_value);   // Note: add inverse because of registry logic.
        }

        /// <summary>
        /// The profile selector this checkbox belongs to.
        /// </summary>
        public object Selector
        {
            get
            {
                return _selector;
            }
            set
            {
                // A non-null selector gets this checkbox added to its reload list. A checkbox is
                // not removed from the list of a selector it previously belonged to.
                if (value != _selector)
                {
                    _selector = value;
                    // register item
                    if (_selector != null)
                    {
                        ((SettingsPowerSchemeSelectorInfo)Selector).ProfileCheckboxes.Add(this);
                    }
                }
            }
        }
    }
}
