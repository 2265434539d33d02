// The settings rows the settings pages build and no SystemSpeedup file declares, written from their callers
// (the Optimizer's 039 holds its own copies under its namespace, on its own SettingsParameterInfo).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    /// <summary>A checkbox with a second line of description.</summary>
    public class SettingsParameterCheckboxInfo2 : SettingsParameterCheckboxInfo
    {
        public SettingsParameterCheckboxInfo2(IUnityContainer container) : base(container) { }

        public object Description2 { get; set; }
        public object HasDescription2 => !string.IsNullOrWhiteSpace((string)Description2);
    }

    /// <summary>A checkbox (Key) with a number field (EditKey) in its title, "Skip larger than [] MB".</summary>
    public class SettingsParameterCheckboxEditInfo : SettingsParameterCheckboxInfo
    {
        private object _editValue;

        public SettingsParameterCheckboxEditInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.CheckBoxEdit;
        }

        public object TitleAfter { get; set; }
        public object EditDefault { get; set; }
        public object EditKey { get; set; }

        /// <summary>null rejects the input.</summary>
        protected virtual object ValidateValue(object value) => int.TryParse(value.ToString(), out _) ? value : null;

        /// <summary>Saves the number field's key only (the box saves its own); a rejected or blank field is not saved: the
        /// stored value comes back.</summary>
        private void SaveEditSetting()
        {
            if (string.IsNullOrWhiteSpace(_editValue?.ToString()))
                ReadSetting();
            else
                SettingsService?.SetValue(new SettingsSetArgs { Section = (string)Section, Key = (string)EditKey, Value = _editValue.ToString() });
        }

        protected override void ReadSetting()
        {
            base.ReadSetting();
            if (SettingsService != null)
                _editValue = SettingsService.GetValue(new SettingsGetArgs { Section = (string)Section, Key = (string)EditKey, Default = EditDefault.ToString() }).Value;
        }

        public object EditValue
        {
            get
            {
                if (_editValue == null) ReadSetting();
                return _editValue;
            }
            set
            {
                if (value == _editValue || _editValue == null) return;
                _editValue = ValidateValue(value);
                SaveEditSetting();
                Update("EditValue");
            }
        }

        /// <summary>Splits at "[]": "Keep [] days" gives Title "Keep" and TitleAfter "days".</summary>
        public string FullTitle
        {
            set
            {
                var i = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
                Title = i >= 0 ? value.Remove(i).Trim() : value;
                TitleAfter = i >= 0 ? value.Substring(i + 2).Trim() : "";
            }
        }

        public override void Reload()
        {
            base.Reload();
            Update("EditValue");
        }
    }

    /// <summary>A checkbox with a text field that must be a valid file name.</summary>
    public class SettingsParameterCheckboxInputInfo : SettingsParameterCheckboxEditInfo
    {
        public SettingsParameterCheckboxInputInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.CheckBoxInput;
        }

        protected override object ValidateValue(object value) => value.ToString().IndexOfAny(Path.GetInvalidFileNameChars()) > -1 ? null : value;
    }

    /// <summary>A row with a button; it stores nothing.</summary>
    public class SettingsParameterButtonInfo : SettingsParameterInfo
    {
        public SettingsParameterButtonInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.Button;
            Default = 0;
        }

        protected override void SaveSetting() { }

        protected override void ReadSetting()
        {
            if (_value == null) _value = Default;
        }

        public ICommand ButtonCommand { get; set; }
        public object ButtonText { get; set; }
    }

    /// <summary>The UI language box: the value is the index of the language, stored as its culture code.
    /// Choosing another language than the running one says that it takes effect after a restart.</summary>
    public class SettingsGeneralLanguageboxInfo : SettingsParameterComboboxInfo
    {
        private readonly int _currentLangIndex;
        private bool _synchLanguageRequest;

        public SettingsGeneralLanguageboxInfo(IUnityContainer container) : base(container)
        {
            Items = Language.GetLanguages();
            _currentLangIndex = GetLanguageIndex(Language.GetCurrentLanguage().CultureCode);
            Default = StringToValue("en-US");
        }

        private List<Language> Languages => (List<Language>)Items;

        private int GetLanguageIndex(string cultureCode) =>
            Languages.FindIndex(l => l.CultureCode.Equals(cultureCode, StringComparison.CurrentCultureIgnoreCase));

        protected override string ValueToString(object value)
        {
            var index = (int)value;
            return index >= 0 && index < Languages.Count ? Languages[index].CultureCode : ValueToString(Default);
        }

        protected override object StringToValue(string value)
        {
            var index = GetLanguageIndex(value);
            return index >= 0 ? index : Default;
        }

        protected override void OnActiveItemChanged()
        {
            if (!_synchLanguageRequest)
                Description = _currentLangIndex != (int)_value ? Resources.Text.Localization.SettingsLanguageDescription : "";
            Update("Description");
            Update("HasDescription");
        }

        /// <summary>Shows the language chosen elsewhere (the tray, the other pages) without storing it again.</summary>
        public void SynchLanguage(string cultureCode)
        {
            _value = GetLanguageIndex(cultureCode);
            Description = _currentLangIndex != (int)_value ? Resources.Text.Localization.SettingsLanguageDescription : "";
            _synchLanguageRequest = true;
            Update("Value");
            _synchLanguageRequest = false;
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.Common
{
    using System.Collections.ObjectModel;

    /// <summary>The power-mode box of the power schemes page: it stores nothing itself; choosing a mode makes the rows
    /// below it (ProfileCheckboxes) read that mode's settings under "Key\mode".</summary>
    public class SettingsPowerSchemeSelectorInfo : SettingsParameterComboboxInfo
    {
        public ObservableCollection<SettingsParameterInfo> ProfileCheckboxes = new ObservableCollection<SettingsParameterInfo>();

        public SettingsPowerSchemeSelectorInfo(IUnityContainer container) : base(container)
        {
            Section = "";
            Key = "";
            Default = 0;
        }

        protected override void SaveSetting() { }

        protected override void ReadSetting()
        {
            if (_value == null) _value = Default;
        }

        protected override void OnActiveItemChanged()
        {
            foreach (var row in ProfileCheckboxes)
                row.Reload();
        }

        /// <summary>"Power Profiles\TurboBoostMode" for the chosen mode; BatteryBoostMode when none is.</summary>
        public string ProfileName()
        {
            var index = (int)_value;
            var items = (ObservableCollection<SettingsPowerSchemeProfileInfo>)Items;
            return Key + @"\" + (index >= 0 && index < items.Count ? items[index].Key : "BatteryBoostMode");
        }
    }

    /// <summary>A switch of the chosen power mode. The registry keeps "Stop..." values the other way round, so the
    /// value is inverted on the way in and out.</summary>
    public class SettingsPowerSchemeCheckboxInfo : SettingsParameterCheckboxInfo
    {
        private SettingsPowerSchemeSelectorInfo _selector;

        public SettingsPowerSchemeCheckboxInfo(IUnityContainer container) : base(container)
        {
            Section = "";
            Default = false;
        }

        protected override void SaveSetting()
        {
            Section = _selector.ProfileName();
            _value = !(bool)_value;
            base.SaveSetting();
            _value = !(bool)_value;
        }

        protected override void ReadSetting()
        {
            Section = _selector.ProfileName();
            base.ReadSetting();
            _value = !(bool)_value;
        }

        public object Selector
        {
            get { return _selector; }
            set
            {
                if (value == _selector) return;
                _selector = (SettingsPowerSchemeSelectorInfo)value;
                _selector?.ProfileCheckboxes.Add(this);
            }
        }
    }

    /// <summary>The chosen power mode's display brightness: a switch with a percentage, under the mode's section.</summary>
    public class SettingsPowerSchemeBrightnessInfo : SettingsParameterCheckboxEditInfo
    {
        private SettingsPowerSchemeSelectorInfo _selector;

        public SettingsPowerSchemeBrightnessInfo(IUnityContainer container) : base(container) { }

        protected override void SaveSetting()
        {
            Section = _selector.ProfileName();
            base.SaveSetting();
        }

        protected override void ReadSetting()
        {
            Section = _selector.ProfileName();
            base.ReadSetting();
        }

        public object Selector
        {
            get { return _selector; }
            set
            {
                if (value == _selector) return;
                _selector = (SettingsPowerSchemeSelectorInfo)value;
                _selector?.ProfileCheckboxes.Add(this);
            }
        }
    }
}
