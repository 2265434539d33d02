/*
 * Extends the checkbox setting with two numeric text entries, a mode index and a finish-action
 * index, all stored in the same settings section through the settings service. The numeric entries
 * are read lazily on first access and then cached. Both indices are reread from the store on every
 * get, except the mode index while a change is in progress. Every setter that accepts a change
 * calls SaveSetting, which writes the base checkbox value and then all four extra values, and then
 * raises a change notification. The SettingNText setters split a label around a "[]" placeholder
 * so the view can place an input between the two parts.
 */
using System;
using System.Windows;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>
    /// Represents a settings parameter of CheckBoxEdit style.
    /// </summary>
    public class SettingsParameterJunkAndIssuesInfo : SettingsParameterCheckboxInfo
    {
        /// <summary>
        /// Settings key for the minimum-issues text; MinIssuesDefault is the fallback passed to the
        /// store when it is read.
        /// </summary>
        public string MinIssuesKey { get; set; }

        public string MinIssuesDefault { get; set; }

        public string MinSizeKey { get; set; }

        public string MinSizeDefault { get; set; }

        public object Modes { get; set; }

        /// <summary>
        /// Used as a settings key name, not as a value: the mode index is stored under this key,
        /// and DefaultMode is its fallback text, which the ModeIndex getter converts with
        /// Convert.ToInt32.
        /// </summary>
        public string SelectedMode { get; set; }

        public string DefaultMode { get; set; }

        public object FinishActions { get; set; }

        public string SelectedAction { get; set; }

        public string DefaultAction { get; set; }

        public string Setting1TextBefore { get; private set; }

        public string Setting1TextAfter { get; private set; }

        public string Setting2TextBefore { get; private set; }

        public string Setting2TextAfter { get; private set; }

        /// <summary>
        /// Null means not yet read; the MinIssuesValue getter loads it from the store on first
        /// access.
        /// </summary>
        private string _minIssuesValue;

        private string _minSizeValue;
        
        private int _modeIndex;
        
        private int _actionIndex;
        
        /// <summary>
        /// True between the mode setter's first notification and its save or confirmation, so the
        /// getter returns the pending index instead of the stored one.
        /// </summary>
        private bool _modeIsChanging;
        
        /// <summary>
        /// Creates an instance.
        /// </summary>
        public SettingsParameterJunkAndIssuesInfo(Microsoft.Practices.Unity.IUnityContainer container)
            : base(container)
        {
            Style = SettingsParameterStyle.CheckBoxEdit;
            NoValueChangeIfProBadgeVisible = false;
        }

        /// <summary>
        /// Returns the value if it is a valid integer, otherwise null.
        /// </summary>
        private string ValidateValue(string value)
        {
            int num;

            // Only the parse result matters; the original text is returned unchanged, so "007"
            // stays "007".
            if (!int.TryParse(value, out num))
            {
                return null;
            }

            return value; ;
        }

        /// <summary>
        /// Saves the setting value.
        /// </summary>
        protected override void SaveSetting()
        {
            // The four extra values below go to the same section after the base value and are
            // skipped when there is no settings service.
            base.SaveSetting();

            if (SettingsService != null)
            {
                // MinIssuesValue is read through its getter, so a null field is reloaded from the
                // store and that stored text is written back.
                SettingsService.SetValue(new Core.Services.Interface.SettingsSetArgs() { Section = (string)Section, Key = MinIssuesKey, Value = MinIssuesValue });
                SettingsService.SetValue(new Core.Services.Interface.SettingsSetArgs() { Section = (string)Section, Key = MinSizeKey, Value = MinSizeValue });
                SettingsService.SetValue(new Core.Services.Interface.SettingsSetArgs() { Section = (string)Section, Key = SelectedMode, Value = _modeIndex.ToString() });
                SettingsService.SetValue(new Core.Services.Interface.SettingsSetArgs() { Section = (string)Section, Key = SelectedAction, Value = _actionIndex.ToString() });
            }
        }

        /// <summary>
        /// Leaves editValue untouched when there is no settings service, so the caller's preset
        /// value survives.
        /// </summary>
        private void ReadSetting(string editKey, ref string editValue, string editDefault)
        {
            if (SettingsService != null)
            {
                editValue = SettingsService.GetValue(new Core.Services.Interface.SettingsGetArgs() { Section = (string)Section, Key = editKey, Default = editDefault }).Value;
            }
        }

        /// <summary>
        /// GUI update friendly property.
        /// </summary>
        public string MinIssuesValue
        {
            get
            {
                if (_minIssuesValue == null)
                {
                    ReadSetting(MinIssuesKey, ref _minIssuesValue, MinIssuesDefault);
                }

                return _minIssuesValue;
            }
            set
            {
                // Changes are ignored until the field has been loaded once. Text that is not an
                // integer becomes null, and SaveSetting's read through the getter then reloads the
                // stored text, so an entry of "abc" writes back the previous value.
                if (value != _minIssuesValue && _minIssuesValue != null)
                {
                    _minIssuesValue = ValidateValue(value);
                    SaveSetting();

                    Update("MinIssuesValue");
                }
            }
        }

        /// <summary>
        /// GUI update friendly property.
        /// </summary>
        public string MinSizeValue
        {
            get
            {
                if (_minSizeValue == null)
                {
                    ReadSetting(MinSizeKey, ref _minSizeValue, MinSizeDefault);
                }

                return _minSizeValue;
            }
            set
            {
                // Same rules as MinIssuesValue: ignored before the first load, and non-integer
                // text reverts to the stored value on save.
                if (value != _minSizeValue && _minSizeValue != null)
                {
                    _minSizeValue = ValidateValue(value);
                    SaveSetting();

                    Update("MinSizeValue");
                }
            }
        }

        /// <summary>
        /// GUI update friendly property.
        /// </summary>
        public int ModeIndex
        {
            get
            {
                // Outside a change the stored index is authoritative; Convert.ToInt32 throws if
                // the stored or default text is not an integer.
                if (!_modeIsChanging)
                {
                    string val = "";
                    ReadSetting(SelectedMode, ref val, DefaultMode);
                    _modeIndex = Convert.ToInt32(val);
                }
                return _modeIndex;
            }
            set
            {
                if (value != _modeIndex)
                {
                    _modeIndex = value;

                    // Notifies while the flag is set, so bound views read the new index from the
                    // field before it is saved or confirmed.
                    _modeIsChanging = true;
                    Update("ModeIndex");

                    // When a pro feature is set and its badge is shown, a non-zero mode is saved
                    // before the badge command runs; mode 0 always takes the normal path.
                    if (ProFeature != Core.Services.Interface.LicenseFeature.None && ShowProBadge && _modeIndex != 0 && ProBadgeCommand != null && ProBadgeCommand.CanExecute(null))
                    {
                        _modeIsChanging = false;
                        SaveSetting();
                        ProBadgeCommand.Execute(null);
                    }
                    else
                    {
                        // Indices 0 to 2 are saved directly; 3 and above are saved only after the
                        // user confirms the maintenance warning.
                        if (value < 3)
                        {
                            _modeIsChanging = false;
                            SaveSetting();
                        }
                        else
                        {
                            _modeIsChanging = false;
                            // The localized text holds line breaks as a backslash followed by n,
                            // which are replaced with real newlines here.
                            if (ShowConfirmation(Container, Resources.Text.Localization.SettingsMaintenanceWarning.Replace(@"\n", Environment.NewLine)))
                            {
                                SaveSetting();
                            }
                            else
                            {
                                // With the flag cleared, this notification makes the getter reread
                                // the stored index, so a declined choice springs back in the view.
                                Update("ModeIndex");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the message box result is true; false or null yields false.
        /// </summary>
        private bool ShowConfirmation(Microsoft.Practices.Unity.IUnityContainer container, string msg)
        {
            var msgBox = container.Resolve<IMessageBox>();
            var result = msgBox.Show(msg, MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result != null)
            {
                return result == true || result == null;
            }
            return false;
        }

        /// <summary>
        /// GUI update friendly property.
        /// </summary>
        public int ActionIndex
        {
            get
            {
                // Always rereads from the store, so the displayed action follows the saved value
                // rather than the field.
                string val = "";
                ReadSetting(SelectedAction, ref val, DefaultAction);
                _actionIndex = Convert.ToInt32(val);
                return _actionIndex;
            }
            set
            {
                if (value != _actionIndex)
                {
                    _actionIndex = value;

                    // Unlike ModeIndex, the badge command runs first, and the new index is still
                    // saved afterwards for any index.
                    if (ProFeature != Core.Services.Interface.LicenseFeature.None && ShowProBadge && ProBadgeCommand != null && ProBadgeCommand.CanExecute(null))
                    {
                        ProBadgeCommand.Execute(null);
                    }

                    SaveSetting();

                    Update("ActionIndex");
                }
            }
        }

        public string Setting1Text
        {
            set
            {
                // Splits a label at the first "[]": "Remove files older than [] days" gives
                // "Remove files older than" and "days". Without a placeholder, the whole text goes
                // before and the after part is empty.
                int index = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
                if (index < 0)
                {
                    Setting1TextBefore = value;
                    Setting1TextAfter = string.Empty;
                }
                else
                {
                    Setting1TextBefore = value.Remove(index).Trim();
                    Setting1TextAfter = value.Substring(index + 2).Trim();
                }
            }
        }

        public string Setting2Text
        {
            set
            {
                int index = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
                if (index < 0)
                {
                    Setting2TextBefore = value;
                    Setting2TextAfter = string.Empty;
                }
                else
                {
                    Setting2TextBefore = value.Remove(index).Trim();
                    Setting2TextAfter = value.Substring(index + 2).Trim();
                }
            }
        }

        /// <summary>
        /// Called by settingsView after OnLoad event to update the states (UI and properties).
        /// </summary>
        public override void Reload()
        {
            // Both numeric entries are reloaded before the base reload so the notifications below
            // carry fresh values; the indices reread themselves in their getters.
            ReadSetting(MinIssuesKey, ref _minIssuesValue, MinIssuesDefault);
            ReadSetting(MinSizeKey, ref _minSizeValue, MinSizeDefault);
            base.Reload();

            Update("MinIssuesValue");
            Update("MinSizeValue");
            Update("ModeIndex");
            Update("ActionIndex");
        }

        public string Setting3Text
        {
            set
            {
                int index = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
                if (index < 0)
                {
                    Setting3TextBefore = value;
                    Setting3TextAfter = string.Empty;
                }
                else
                {
                    Setting3TextBefore = value.Remove(index).Trim();
                    Setting3TextAfter = value.Substring(index + 2).Trim();
                }
            }
        }
        
        public string Setting3TextBefore { get; set; }

        public string Setting3TextAfter { get; set; }

        public string Setting4Text
        {
            set
            {
                int index = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
                if (index < 0)
                {
                    Setting4TextBefore = value;
                    Setting4TextAfter = string.Empty;
                }
                else
                {
                    Setting4TextBefore = value.Remove(index).Trim();
                    Setting4TextAfter = value.Substring(index + 2).Trim();
                }
            }
        }
        
        public string Setting4TextBefore { get; set; }

        public string Setting4TextAfter { get; set; }
    }
}
