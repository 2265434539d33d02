/*
 * Base view model for one row on a settings page, bound through INotifyPropertyChanged. Value is
 * loaded lazily from the settings service by Section and Key and converted through the virtual
 * ValueToString and StringToValue pair. Each accepted change is saved, announced, and broadcast as
 * a refresh message for its section. Derived rows override SaveSetting, ReadSetting or the
 * converters to change storage. Rows tied to a license feature can show a pro badge; unless
 * NoValueChangeIfProBadgeVisible is cleared, they refuse edits and open the upgrade message
 * instead.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Expression.Interactivity.Core;
using Microsoft.Practices.Unity;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Localization = Dalrotia.SystemSpeedup.UI.Resources.Text.Localization;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class SettingsParameterInfo : INotifyPropertyChanged
    {
        protected SettingsParameterStyle Style;
        /// <summary>
        /// Cached stored value; null means not yet read, and the Value getter reloads it on the
        /// next read.
        /// </summary>
        protected object _value;
        protected IUnityContainer Container;

        protected ISettingsServiceClient SettingsService;
        protected ILicenseServiceClient LicenseService;

        #region Public Properties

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
        /// Derived rows clear this so the pro badge neither locks Value nor substitutes ProDefault.
        /// </summary>
        protected bool NoValueChangeIfProBadgeVisible = true;

        #endregion

        #region Constructor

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

        #endregion

        #region Protected Methods

        protected virtual void SaveSetting()
        {
            // ValueToString(Value) goes through the getter, so a null cache is reread first; a
            // blank string form is never written, and the stored value is reloaded into the cache
            // instead.
            if (string.IsNullOrWhiteSpace(ValueToString(Value)))
            {
                ReadSetting();
                Value = _value;
            }
            else if (SettingsService != null)
            {
                SettingsService.SetValue(new SettingsSetArgs() { Section = (string) Section, Key = (string) Key, Value = ValueToString(_value) });
            }
        }

        protected virtual void ReadSetting()
        {
            if (SettingsService != null)
            {
                // IgnoreCache requests a fresh read each time; Default is sent in string form, and
                // the reply is converted back with StringToValue.
                var resp = SettingsService.GetValue(new SettingsGetArgs() { Section = (string) Section, Key = (string) Key, Default = ValueToString(Default), IgnoreCache = true });
                _value = StringToValue(resp.Value);
            }
        }

        protected virtual string ValueToString(object value)
        {
            return value.ToString();
        }

        protected virtual object StringToValue(string value)
        {
            return value;
        }

        protected bool ValueChangedAllowed()
        {
            // Only rows with a license feature, the lock enabled and a visible badge are blocked;
            // the upgrade message is shown, and raising Value lets the bound control read the
            // unchanged value back.
            if (ProFeature != LicenseFeature.None && NoValueChangeIfProBadgeVisible && ShowProBadge)
            {
                if (ProBadgeCommand != null && ProBadgeCommand.CanExecute(null))
                {
                    ProBadgeCommand.Execute(null);
                }
                Update("Value");
                return false;
            }
            return true;
        }

        #endregion

        #region Public Methods
      
        public object TextColor
        {
            get
            {
                // Both brushes are looked up by resource key in the running application's
                // resources, so those keys must exist there.
                return Accessible ? (SolidColorBrush)Application.Current.FindResource("FontDarkText") :
                    (SolidColorBrush)Application.Current.FindResource("FontGreyTextDisabled");
            }
        }

        /// <summary>
        /// Description must be a string or null for this cast.
        /// </summary>
        public object HasDescription => !string.IsNullOrWhiteSpace((string) Description);

        public object IsCheckbox => Style == SettingsParameterStyle.Checkbox;

        public bool IsCombobox => Style == SettingsParameterStyle.Combobox;

        public bool IsCheckboxEdit => Style == SettingsParameterStyle.CheckBoxEdit;

        public bool IsHeadline => Style == SettingsParameterStyle.Headline;

        public bool IsExpander => Style == SettingsParameterStyle.Expander;

        public bool IsSelector => Style == SettingsParameterStyle.Selector;

        public bool IsDriveList => Style == SettingsParameterStyle.DriveList;

        public bool IsButton => Style == SettingsParameterStyle.Button;

        public bool IsEdit => Style == SettingsParameterStyle.Edit;

        public bool IsStringList => Style == SettingsParameterStyle.StringList;

        public bool IsCheckboxInput => Style == SettingsParameterStyle.CheckBoxInput;

        public bool ShowProBadge
        {
            get
            {
                if (ProFeature == LicenseFeature.None)
                {
                    return false;
                }
                // The license service is queried on every read; the badge shows when the returned
                // Available is nonzero.
                var resp = LicenseService.GetFeature(new LicenseFeatureArgs() { Feature = ProFeature });
                return (int)resp.Available != 0;
            }
        }

        public void Update(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string ProBadgeText => Localization.ProBadgeText;

        public void UpdateProFeature()
        {
            // Raising ShowProBadge makes bindings read it again, which queries the license service
            // afresh.
            if (ProFeature != LicenseFeature.None)
            {
                Update("ShowProBadge");
            }
        }

        #endregion

        #region Value property

        public object Value
        {
            get
            {
                // While the badge locks the row and ProDefault is set, the view sees ProDefault
                // instead of the stored value.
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
                // The object comparison checks references, so a freshly boxed value equal to the
                // cached one still passes; null is always ignored.
                if (value != _value && value != null)
                {
                    if (!ValueChangedAllowed())
                    {
                        return;
                    }
                    _value = value;
                    SaveSetting();
                    Update("Value");

                    // Rows with an empty Section, such as the group and description rows, send no
                    // refresh message.
                    if (!string.IsNullOrWhiteSpace((string) Section))
                    {
                        Messenger.Default.Send(new RefreshSettingsMessage((string)Section));
                    }
                }
            }
        }

        #endregion

        public virtual void Reload()
        {
            // ReadSetting overwrites the cache directly, bypassing the setter, so nothing is saved
            // or broadcast; only Value is announced again.
            ReadSetting();
            Update("Value");
        }

        //for showing Pro only settings upgrade message form UI
        public ICommand ProBadgeCommand => new ActionCommand(() =>
        {
            // A new ActionCommand is built on each read; executing it broadcasts the upgrade
            // message tagged with ProBadgeOrigin.
            Messenger.Default.Send(new ShowUpgradeNowMessage() { Origin = ProBadgeOrigin });
        });

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
