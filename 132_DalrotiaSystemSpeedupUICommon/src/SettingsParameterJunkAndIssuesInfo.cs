/*
 * Checkbox row with extra inline inputs: two numeric text fields, a mode choice and a
 * finish-action choice, all stored in the row's Section. The checkbox keeps Key, and the numbers
 * go under MinIssuesKey and MinSizeKey. The two indexes go under the keys named by SelectedMode
 * and SelectedAction, so those two properties hold key names, not chosen values. Each accepted
 * change runs SaveSetting, which writes all five entries at once. The mode and action indexes are
 * reread from the store on each get, so refusing a change only means announcing the property
 * again.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System;
using System.Windows.Threading;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class SettingsParameterJunkAndIssuesInfo : SettingsParameterCheckboxInfo
    {
        public SettingsParameterJunkAndIssuesInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.CheckBoxEdit;
            // The pro badge here neither locks the checkbox nor swaps in ProDefault; the mode and
            // action setters handle the upgrade message themselves.
            NoValueChangeIfProBadgeVisible = false;
        }

        public string MinIssuesKey { get; set; }
        public string MinIssuesDefault { get; set; }

        public string MinSizeKey { get; set; }
        public string MinSizeDefault { get; set; }

        public object Modes { get; set; }
        public string SelectedMode { get; set; }
        public string DefaultMode { get; set; }
        public object FinishActions { get; set; }
        public string SelectedAction { get; set; }
        public string DefaultAction { get; set; }

        /// <summary>
        /// Returns null for text that is not an int, such as "12a"; "12" passes unchanged.
        /// </summary>
        private string ValidateValue(string value)
        {
            int n;
            return !int.TryParse(value, out n) ? null : value;
        }

        protected override void SaveSetting()
        {
            base.SaveSetting();

            if (SettingsService != null)
            {
                // MinIssuesValue and MinSizeValue are read through their getters, so a field
                // cleared by ValidateValue is reloaded from the store before it is written back.
                SettingsService.SetValue(new SettingsSetArgs() { Section = (string)Section, Key = MinIssuesKey, Value = MinIssuesValue });
                SettingsService.SetValue(new SettingsSetArgs() { Section = (string)Section, Key = MinSizeKey, Value = MinSizeValue });
                SettingsService.SetValue(new SettingsSetArgs() { Section = (string)Section, Key = SelectedMode, Value = _modeIndex.ToString() });
                SettingsService.SetValue(new SettingsSetArgs() { Section = (string)Section, Key = SelectedAction, Value = _actionIndex.ToString() });
            }
        }

        /// <summary>
        /// Unlike the base ReadSetting, this reads any key of the Section and does not set
        /// IgnoreCache; with no service, editValue keeps what the caller passed.
        /// </summary>
        private void ReadSetting(string editKey, ref string editValue, string editDefault)
        {
            if (SettingsService != null)
            {
                var resp = SettingsService.GetValue(new SettingsGetArgs() { Section = (string)Section, Key = editKey, Default = editDefault });
                editValue = resp.Value;
            }
        }

        #region MinIssuesValue

        private string _minIssuesValue;

        public string MinIssuesValue
        {
            get
            {
                if (_minIssuesValue == null)
                {
                    ReadSetting(MinIssuesKey, ref(_minIssuesValue), MinIssuesDefault);
                }
                return _minIssuesValue;
            }
            set
            {
                // Writes are ignored until the getter has loaded the field. Invalid text sets the
                // field to null, so SaveSetting rereads and rewrites the stored number; typing
                // "abc" over a stored "5" keeps "5".
                if (value != _minIssuesValue && _minIssuesValue != null)
                {
                    _minIssuesValue = ValidateValue(value);
                    SaveSetting();

                    Update("MinIssuesValue");
                }
            }
        }

        #endregion

        #region MinSizeValue

        private string _minSizeValue;

        public string MinSizeValue
        {
            get
            {
                if (_minSizeValue == null)
                {
                    ReadSetting(MinSizeKey, ref (_minSizeValue), MinSizeDefault);
                }
                return _minSizeValue;
            }
            set
            {
                if (value != _minSizeValue && _minSizeValue != null)
                {
                    // Same rule as MinIssuesValue: a write takes effect only after a first read,
                    // and non-integer text reverts to the stored number.
                    _minSizeValue = ValidateValue(value);
                    SaveSetting();

                    Update("MinSizeValue");
                }
            }
        }
        #endregion

        #region ModeIndex
        private int _modeIndex;

        /// <summary>
        /// True while a new mode is being announced, so the getter returns the pending _modeIndex
        /// instead of rereading the store.
        /// </summary>
        private bool _modeIsChanging = false;

        public int ModeIndex
        {
            get
            {
                if (!_modeIsChanging)
                {
                    var editModeValue = "";
                    ReadSetting(SelectedMode, ref(editModeValue), DefaultMode);
                    // Convert.ToInt32 needs the stored text to be an int string.
                    _modeIndex = Convert.ToInt32(editModeValue);
                }
                return _modeIndex;
            }
            set
            {
                if (value != _modeIndex)
                {
                    _modeIndex = value;
                    // Set before Update so that bindings reading ModeIndex during the notification
                    // see the new choice.
                    _modeIsChanging = true;
                    Update("ModeIndex");

                    //JAI pro feature, show upgrade message
                    if (ProFeature != LicenseFeature.None && ShowProBadge && _modeIndex != 0 &&
                        ProBadgeCommand != null && ProBadgeCommand.CanExecute(null))
                    {
                        // Any nonzero mode under a visible badge opens the upgrade message and
                        // saves nothing. At ContextIdle priority the flag is then cleared and
                        // ModeIndex announced again, so the control reads the stored mode back
                        // after pending higher-priority dispatcher work.
                        ProBadgeCommand.Execute(null);
                        var timer = Container.Resolve<Dispatcher>();
                        timer.BeginInvoke(new Action(() =>
                        {
                            _modeIsChanging = false;
                            Update("ModeIndex");
                        }), DispatcherPriority.ContextIdle);
                        return;
                    }

                    // Modes 3 and up need the user's consent to the maintenance warning, whose
                    // literal backslash-n sequences are turned into line breaks. On No, nothing is
                    // saved, and announcing ModeIndex again makes the control show the stored
                    // mode. Modes 0 to 2 are saved at once.
                    if (value >= 3)
                    {
                        _modeIsChanging = false;
                        if (ShowConfirmation(Container, Localization.SettingsMaintenanceWarning.Replace("\\n", Environment.NewLine)))
                        {
                            SaveSetting();
                        }
                        else
                        {
                            Update("ModeIndex");
                        }
                    }
                    else
                    {
                        _modeIsChanging = false;
                        SaveSetting();
                    }
                }
            }
        }
        #endregion

        private bool ShowConfirmation(IUnityContainer container, string msg)
        {
            var response = container.Resolve<IMessageBox>().Show(msg, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, false);
            // Only a true response counts as Yes; a null or false response declines.
            return response != null && response != false;
        }

        #region ActionIndex
        private int _actionIndex;

        public int ActionIndex
        {
            get
            {
                // Always rereads the store, so _actionIndex matches the stored index after every
                // get.
                var editActionValue = "";
                ReadSetting(SelectedAction, ref(editActionValue), DefaultAction);
                _actionIndex = Convert.ToInt32(editActionValue);
                return _actionIndex;
            }
            set
            {
                if (value != _actionIndex)
                {
                    _actionIndex = value;
                    //JAI pro feature, show upgrade message
                    if (ProFeature != LicenseFeature.None && ShowProBadge)
                    {
                        if (ProBadgeCommand != null && ProBadgeCommand.CanExecute(null))
                        {
                            ProBadgeCommand.Execute(null);
                        }
                    }
                    // Saved even when the badge showed the upgrade message above, unlike
                    // ModeIndex, which refuses the change.
                    SaveSetting();
                    Update("ActionIndex");
                }
            }
        }
        #endregion

        #region Setting1Text
        public string Setting1Text
        {
            set
            {
                // Splits at the first "[]" around an inline input: "Delete files older than []
                // days" gives Before "Delete files older than" and After "days"; without "[]" all
                // the text goes before. No PropertyChanged is raised for the parts.
                var open = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
                if (open < 0)
                {
                    Setting1TextBefore = value;
                    Setting1TextAfter = string.Empty;
                }
                else
                {
                    Setting1TextBefore = value.Remove(open).Trim();
                    Setting1TextAfter = value.Substring(open + 2).Trim();
                }
            }
        }

        public string Setting1TextBefore { get; private set; }

        public string Setting1TextAfter { get; private set; }
        #endregion

        #region Setting2Text
        public string Setting2Text
        {
            set
            {
                // Same "[]" split as Setting1Text.
                var open = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
                if (open < 0)
                {
                    Setting2TextBefore = value;
                    Setting2TextAfter = string.Empty;
                }
                else
                {
                    Setting2TextBefore = value.Remove(open).Trim();
                    Setting2TextAfter = value.Substring(open + 2).Trim();
                }
            }
        }

        public string Setting2TextBefore { get; private set; }

        public string Setting2TextAfter { get; private set; }
        #endregion

        public override void Reload()
        {
            // The number fields are overwritten from the store even if already loaded; base.Reload
            // rereads the checkbox, and the index getters reread themselves when announced below.
            ReadSetting(MinIssuesKey, ref (_minIssuesValue), MinIssuesDefault);
            ReadSetting(MinSizeKey, ref (_minSizeValue), MinSizeDefault);
            base.Reload();
            Update("MinIssuesValue");
            Update("MinSizeValue");
            Update("ModeIndex");
            Update("ActionIndex");
        }

        #region Setting3Text
        public string Setting3Text
        {
            set
            {
                // Same "[]" split; unlike Setting1 and Setting2, the Setting3 and Setting4 parts
                // also have public setters.
                var open = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
                if (open < 0)
                {
                    Setting3TextBefore = value;
                    Setting3TextAfter = string.Empty;
                }
                else
                {
                    Setting3TextBefore = value.Remove(open).Trim();
                    Setting3TextAfter = value.Substring(open + 2).Trim();
                }
            }
        }

        public string Setting3TextBefore { get; set; }

        public string Setting3TextAfter { get; set; }
        #endregion

        #region Setting4Text
        public string Setting4Text
        {
            set
            {
                var open = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
                if (open < 0)
                {
                    Setting4TextBefore = value;
                    Setting4TextAfter = string.Empty;
                }
                else
                {
                    Setting4TextBefore = value.Remove(open).Trim();
                    Setting4TextAfter = value.Substring(open + 2).Trim();
                }
            }
        }

        public string Setting4TextBefore { get; set; }

        public string Setting4TextAfter { get; set; }
        #endregion
    }
}
