/*
 * Bindable model for one settings entry, identified by Section and Key. Its Value is read lazily
 * through ISettingsService, written back on each accepted change and announced through
 * PropertyChanged. A change with a non-blank Section also sends a RefreshSettingsMessage for that
 * section. When a licence feature is attached and the licence service reports it as not enabled,
 * the entry shows a pro badge. While NoValueChangeIfProBadgeVisible is true, such an entry reports
 * ProDefault (if set) and turns edits into a ShowUpgradeNowMessage. Subclasses choose a Style and
 * can override string conversion, saving and reloading.
 */
using System.ComponentModel;
using System.Windows.Input;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.UI.Resources.Text;
using Microsoft.Expression.Interactivity.Core;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.Common
{
    public class SettingsParameterInfo : INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Both services are resolved once here; with ProFeature left at None, the badge stays
        /// hidden and Value is never replaced by ProDefault.
        /// </summary>
        public SettingsParameterInfo(IUnityContainer container)
        {
            Container = container;
            SettingsService = Container.Resolve<ISettingsService>();
            LicenseService = Container.Resolve<ILicenseServiceHost>();
            ProFeature = LicenseFeature.None;
            ProBadgeOrigin = ShowUpgradeNowMessageOrigin.None;
            ProDefault = null;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Set by subclasses in their constructors; each Is* binding property below compares
        /// against it.
        /// </summary>
        protected SettingsParameterStyle Style;
        public object Title { get; set; }
        public object Description { get; set; }
        public object Section { get; set; }
        public object Key { get; set; }
        /// <summary>
        /// Backing store for Value; null means the value has not been read yet, which makes the
        /// Value getter call ReadSetting.
        /// </summary>
        protected object _value;
        public object Default { get; set; }
        /// <summary>
        /// When true, a visible pro badge makes the getter report ProDefault and makes the setter
        /// reject edits.
        /// </summary>
        protected bool NoValueChangeIfProBadgeVisible = true;
        public LicenseFeature ProFeature { get; set; }
        public ShowUpgradeNowMessageOrigin ProBadgeOrigin { get; set; }
        public object ProDefault { get; set; }
        protected IUnityContainer Container;
        protected ISettingsService SettingsService;
        protected ILicenseServiceHost LicenseService;

        #endregion Properties

        #region Settings

        protected virtual void SaveSetting()
        {
            // Example: a text entry cleared to spaces gives a blank string, so the stored value is
            // re-read and nothing is written.
            if (string.IsNullOrWhiteSpace(ValueToString(Value)))
            {
                // ensure we never store an empty setting, act as if Cancel was pressed
                ReadSetting();
                Value = _value;
                return;
            }
            if (SettingsService != null)
                SettingsService.SetValue(new SettingsSetArgs
                {
                    Section = (string)Section,
                    Key = (string)Key,
                    Value = ValueToString(_value)
                });
        }

        // save & read an explicit value
        protected virtual void ReadSetting()
        {
            // Reads with IgnoreCache set and with Default passed in string form, then converts the
            // result with StringToValue; without a settings service, _value is left as it was.
            if (SettingsService != null)
                _value = StringToValue(SettingsService.GetValue(new SettingsGetArgs
                {
                    Section = (string)Section,
                    Key = (string)Key,
                    Default = ValueToString(Default),
                    IgnoreCache = true
                }).Value);
        }

        /// <summary>
        /// The base conversions treat the value as text (ToString out, the raw string back);
        /// subclasses override this pair to store other types as strings.
        /// </summary>
        protected virtual string ValueToString(object value)
        {
            return value.ToString();
        }

        protected virtual object StringToValue(string value)
        {
            return value;
        }

        #endregion Settings

        #region Binding

        /// <summary>
        /// HasDescription and IsCheckbox return boxed booleans typed as object, and HasDescription
        /// expects Description to be a string or null.
        /// </summary>
        public object HasDescription { get { return !string.IsNullOrWhiteSpace((string)Description); } }
        public object IsCheckbox { get { return Style == SettingsParameterStyle.Checkbox; } }
        public bool IsCombobox { get { return Style == SettingsParameterStyle.Combobox; } }
        public bool IsCheckboxEdit { get { return Style == SettingsParameterStyle.CheckBoxEdit; } }
        public bool IsHeadline { get { return Style == SettingsParameterStyle.Headline; } }
        public bool IsExpander { get { return Style == SettingsParameterStyle.Expander; } }
        public bool IsSelector { get { return Style == SettingsParameterStyle.Selector; } }
        public bool IsDriveList { get { return Style == SettingsParameterStyle.DriveList; } }
        public bool IsButton { get { return Style == SettingsParameterStyle.Button; } }

        public bool ShowProBadge
        {
            get
            {
                // Queries the licence service on every read, so the result follows licence changes
                // whenever bindings re-read it, for example after UpdateProFeature.
                return ProFeature != LicenseFeature.None && LicenseService.GetFeature(new LicenseFeatureArgs()
                {
                    Feature = ProFeature
                }).Available != LicenseFeatureAvailable.Enabled; // was LicenseFeatureAvailability.Available, a name declared nowhere
            }
        }

        public void Update(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string ProBadgeText
        {
            get
            {
                return Localization.ProBadgeText;
            }
        }

        public void UpdateProFeature()
        {
            // Entries without a licence feature never show the badge, so no notification is needed
            // for them.
            if (ProFeature != LicenseFeature.None)
                Update("ShowProBadge");
        }

        public object Value
        {
            get
            {
                // The pro default is returned before any lazy load, so a locked entry does not
                // read its stored value here.
                if (ProDefault != null && ProFeature != LicenseFeature.None && NoValueChangeIfProBadgeVisible && ShowProBadge)
                    return ProDefault;
                // lazy load
                if (_value == null)
                    ReadSetting();

                return _value;
            }
            set
            {
                // Null assignments and re-assigning the same object are ignored, with no save and
                // no messages.
                if (value != _value && value != null)
                {
                    // oops, someone tried to change the value while the pro badge is showing
                    // tell the UI this did not contribute and show the pro badge
                    if (ProFeature != LicenseFeature.None && NoValueChangeIfProBadgeVisible && ShowProBadge)
                    {
                        if (ProBadgeCommand != null && ProBadgeCommand.CanExecute(null))
                            ProBadgeCommand.Execute(null);
                        // Bindings re-read the getter, so the control snaps back to ProDefault or
                        // the stored value.
                        Update("Value"); // reset UI back to default
                        return;
                    }
                    _value = value;
                    // SaveSetting runs after _value is assigned because it reads it; a blank entry
                    // is replaced by the stored value, which the next notification shows.
                    SaveSetting();
                    Update("Value"); // just in case someone set invalid values
                    // tell the UI to reload settings that have an effect
                    if (!string.IsNullOrWhiteSpace((string)Section))
                        Messenger.Default.Send(new RefreshSettingsMessage((string)Section));
                }
            }
        }

        public virtual void Reload()
        {
            // Re-reads from the service past its cache, replacing whatever _value held, then
            // notifies bindings.
            ReadSetting();
            Update("Value");
        }

        public ICommand ProBadgeCommand
        {
            get
            {
                // A new command is built on every get; running it sends a ShowUpgradeNowMessage
                // tagged with ProBadgeOrigin.
                return new ActionCommand(() =>
                {
                    Messenger.Default.Send(new ShowUpgradeNowMessage()
                    {
                        Origin = ProBadgeOrigin
                    });
                });
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Binding
    }
}
