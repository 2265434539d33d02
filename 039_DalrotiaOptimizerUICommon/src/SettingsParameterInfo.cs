/*
 * One editable settings entry in the UI, read from and written to the settings service under
 * Section and Key. Value reads the stored string on first use, and setting it writes the new value
 * back. It then raises PropertyChanged and sends a RefreshSettingsMessage for the section. When
 * ProFeature is set and the license service does not report that feature as available, edits are
 * refused and an upgrade message is sent instead. ProDefault, when set, is shown in place of the
 * stored value. The Is* flags compare Style so that views can choose an editor. Derived types
 * change the string conversion by overriding ValueToString and StringToValue.
 */
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Expression.Interactivity.Core;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.Resources.Xaml;

namespace Dalrotia.Optimizer.UI.Common
{
    using System.ComponentModel;

    public class SettingsParameterInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// The Is* properties compare against this. It is never assigned in this class.
        /// </summary>
        protected SettingsParameterStyle Style;
        /// <summary>
        /// Null means the value has not been read yet, and the Value getter then calls ReadSetting.
        /// </summary>
        protected object _value;
        protected IUnityContainer Container;
        protected ISettingsServiceClient SettingsService;
        protected ILicenseServiceClient LicenseService;
        public object Title { get; set; }
        public object Description { get; set; }
        public object Section { get; set; }
        public object Key { get; set; }
        public object Default { get; set; }
        public LicenseFeature ProFeature { get; set; }
        public ShowUpgradeNowMessageOrigin ProBadgeOrigin { get; set; }
        public object ProDefault { get; set; }
        public bool Accessible { get; set; }
        /// <summary>
        /// When true, a visible pro badge blocks changes and makes Value return ProDefault.
        /// </summary>
        protected bool NoValueChangeIfProBadgeVisible = true;

        /// <summary>
        /// The settings and license services are resolved once here. By default an entry has no
        /// licensed feature and is accessible.
        /// </summary>
        public SettingsParameterInfo(IUnityContainer container)
        {
            Container = container;
            SettingsService = container.Resolve<ISettingsServiceClient>();
            LicenseService = container.Resolve<ILicenseServiceClient>();
            ProFeature = LicenseFeature.None;
            ProBadgeOrigin = ShowUpgradeNowMessageOrigin.None;
            ProDefault = null;
            Accessible = true;
        }

        /// <summary>
        /// Blank values are never written; the stored value is read back into _value instead.
        /// Section and Key are cast to string, so non-string contents throw.
        /// </summary>
        protected virtual void SaveSetting()
        {
            if (string.IsNullOrWhiteSpace(ValueToString(Value)))
            {
                // don't save empty settings
                ReadSetting();
                Value = _value;
                return;
            }
            if (SettingsService != null)
            {
                SettingsService.SetValue(new SettingsSetArgs
                {
                    Section = (string)Section,
                    Key = (string)Key,
                    Value = ValueToString(_value)
                });
            }
        }

        /// <summary>
        /// IgnoreCache asks for a fresh read. Default is sent as a string to serve as the fallback.
        /// Without a service, _value is left unchanged.
        /// </summary>
        protected virtual void ReadSetting()
        {
            if (SettingsService != null)
            {
                _value = StringToValue(SettingsService.GetValue(new SettingsGetArgs
                {
                    Section = (string)Section,
                    Key = (string)Key,
                    Default = ValueToString(Default),
                    IgnoreCache = true
                }).Value);
            }
        }

        /// <summary>
        /// The base version throws on null. Overrides must round-trip with StringToValue.
        /// </summary>
        protected virtual string ValueToString(object value)
        {
            return value.ToString();
        }

        protected virtual object StringToValue(string value)
        {
            return value;
        }

        /// <summary>
        /// When refused, this raises a change on Value so the bound control reads the old value
        /// back, and it returns false.
        /// </summary>
        protected bool ValueChangedAllowed()
        {
            if (ProFeature != LicenseFeature.None && NoValueChangeIfProBadgeVisible && ShowProBadge)
            {
                if (ProBadgeCommand != null && ProBadgeCommand.CanExecute(null))
                {
                    ProBadgeCommand.Execute(null);
                }
                Update("Value"); // reset to old value
                return false;
            }
            return true;
        }

        public object TextColor
        {
            get
            {
                if (Accessible)
                {
                    // FindResource throws if either brush key is missing from the application
                    // resources.
                    return (SolidColorBrush)Application.Current.FindResource("FontDarkText");
                }
                return (SolidColorBrush)Application.Current.FindResource("FontGreyTextDisabled");
            }
        }

        public object HasDescription
        {
            // Description must hold a string or null, or the cast throws.
            get { return !string.IsNullOrWhiteSpace((string)Description); }
        }

        public object IsCheckbox
        {
            get { return Style == SettingsParameterStyle.Checkbox; }
        }

        public bool IsCombobox
        {
            get { return Style == SettingsParameterStyle.Combobox; }
        }

        public bool IsCheckboxEdit
        {
            get { return Style == SettingsParameterStyle.CheckBoxEdit; }
        }

        public bool IsHeadline
        {
            get { return Style == SettingsParameterStyle.Headline; }
        }

        public bool IsExpander
        {
            get { return Style == SettingsParameterStyle.Expander; }
        }

        public bool IsSelector
        {
            get { return Style == SettingsParameterStyle.Selector; }
        }

        public bool IsDriveList
        {
            get { return Style == SettingsParameterStyle.DriveList; }
        }

        public bool IsButton
        {
            get { return Style == SettingsParameterStyle.Button; }
        }

        public bool IsEdit
        {
            get { return Style == SettingsParameterStyle.Edit; }
        }

        public bool IsStringList
        {
            get { return Style == SettingsParameterStyle.StringList; }
        }

        public bool IsCheckboxInput
        {
            get { return Style == SettingsParameterStyle.CheckBoxInput; }
        }

        /// <summary>
        /// The license service is asked on every read. Any availability other than Yes shows the
        /// badge.
        /// </summary>
        public bool ShowProBadge
        {
            get
            {
                if (ProFeature == LicenseFeature.None)
                {
                    return false;
                }
                return LicenseService.GetFeature(new LicenseFeatureArgs
                {
                    Feature = ProFeature
                }).Available != LicenseFeatureAvailable.Yes;
            }
        }

        public void Update(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string ProBadgeText
        {
            get { return Localization.ProBadgeText; }
        }

        /// <summary>
        /// Call this after the license changes so bindings re-check ShowProBadge. It is only raised
        /// for entries with a licensed feature.
        /// </summary>
        public void UpdateProFeature()
        {
            if (ProFeature != LicenseFeature.None)
            {
                Update("ShowProBadge");
            }
        }

        public object Value
        {
            get
            {
                // This takes priority over the stored value, so a locked entry shows ProDefault
                // without reading the store.
                if (ProDefault != null && ProFeature != LicenseFeature.None && NoValueChangeIfProBadgeVisible && ShowProBadge)
                {
                    return ProDefault;
                }
                if (_value == null)
                {
                    ReadSetting();
                }
                return _value;
            }
            set
            {
                // This is a reference comparison on object, so an equal but distinct value still
                // counts as a change and is saved. A null is ignored, so the setter cannot clear
                // the value.
                if (value != _value && value != null)
                {
                    if (!ValueChangedAllowed())
                    {
                        return;
                    }
                    _value = value;
                    SaveSetting();
                    Update("Value");
                    // Other entries listening for this message can reload when this section
                    // changes.
                    if (!string.IsNullOrWhiteSpace((string)Section))
                    {
                        Messenger.Default.Send(new RefreshSettingsMessage((string)Section));
                    }
                }
            }
        }

        /// <summary>
        /// This re-reads the store even if a value is cached and notifies bindings.
        /// </summary>
        public virtual void Reload()
        {
            ReadSetting();
            Update("Value");
        }

        /// <summary>
        /// A new command is built on each access. It broadcasts ShowUpgradeNowMessage tagged with
        /// ProBadgeOrigin.
        /// </summary>
        public ICommand ProBadgeCommand
        {
            get
            {
                return new ActionCommand(() =>
                {
                    Messenger.Default.Send(new ShowUpgradeNowMessage
                    {
                        Origin = ProBadgeOrigin
                    });
                });
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
