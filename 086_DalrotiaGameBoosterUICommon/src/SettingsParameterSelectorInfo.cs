/*
 * Adds a combobox settings row whose Value is read lazily and saved on each change. A value of -1
 * is passed straight through, which is used to make the bound control re-read. A change to a
 * pro-gated setting is refused: the pro badge command runs and the selection is bounced back.
 * Every accepted change in a named section broadcasts RefreshSettingsMessage.
 */
using System.Windows.Input;
using Dalrotia.GameBooster.Core.Contracts;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.Common
{
    public class SettingsParameterComboboxInfo : SettingsParameterInfo
    {
        public object Items { get; set; }
        
        public SettingsParameterComboboxInfo(IUnityContainer container)
            : base(container)
        {
            Style = SettingsParameterStyle.Combobox;
        }
        protected virtual void OnActiveItemChanged() { }
        /// <summary>
        /// Each read returns a new command that calls OnActiveItemChanged.
        /// </summary>
        public ICommand ChangeActiveItem
        {
            get
            {
                return new DelegateCommand(OnActiveItemChanged);
            }
        }

        public object Value
        {
            get
            {
                if (_value is int && ((int)_value) == -1)
                {
                    return _value;
                }
                // While the pro badge is shown and value changes are blocked, ProDefault is
                // reported instead of the stored value.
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
                if (value != _value && value != null)
                {
                    // The reset is posted through the dispatcher so it runs after the current
                    // selection change completes. Announcing -1 and then the old value makes the
                    // combobox drop the user's pick and show the saved one again.
                    if (ProFeature != LicenseFeature.None && NoValueChangeIfProBadgeVisible && ShowProBadge)
                    {
                        //force the app to show the how does it work
                        if (ProBadgeCommand != null && ProBadgeCommand.CanExecute(null))
                        {
                            ProBadgeCommand.Execute(null);
                        }

                        //force the combo box to show the first entry
                        System.Windows.Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
                            {
                                var tempValue = _value;
                                _value = -1;
                                Update("Value");
                                _value = tempValue;
                                Update("Value");
                            }));
                        return;
                    }
                    _value = value;
                    SaveSetting();
                    Update("Value");

                    // Other views listening for this section name refresh after the save; an empty
                    // section sends nothing.
                    if (!string.IsNullOrWhiteSpace((string)Section))
                    {
                        Messenger.Default.Send(new RefreshSettingsMessage((string)Section));
                    }
                }
            }
        }
    }

    /// <summary>
    /// A combobox setting shown with the Selector style, with no other differences.
    /// </summary>
    public class SettingsParameterSelectorInfo : SettingsParameterComboboxInfo
    {
        public SettingsParameterSelectorInfo(IUnityContainer container)
            : base(container)
        {
            Style = SettingsParameterStyle.Selector;
        }
    }
}
