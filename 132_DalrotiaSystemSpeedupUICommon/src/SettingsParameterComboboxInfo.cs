using System;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class SettingsParameterComboboxInfo : SettingsParameterInfo
    {
        public object Items { get; set; }

        public SettingsParameterComboboxInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.Combobox;
        }

        protected virtual void OnActiveItemChanged()
        {
        }

        public ICommand ChangeActiveItem => new DelegateCommand(OnActiveItemChanged);

        /// <summary>
        /// Hides the base Value, so code that reads or writes through a SettingsParameterInfo
        /// reference skips this logic.
        /// </summary>
        public new object Value
        {
            get
            {
                // The -1 is returned unchanged so the binding sees a value that differs from the
                // current one.
                if (_value is int && (int) _value == -1)
                {
                    // return the value to switch the combobox back to the original value
                    return _value;
                }
                // While the pro badge blocks changes, the control shows ProDefault whatever value
                // is stored.
                if (ProDefault != null &&
                    ProFeature != Core.Services.Interface.LicenseFeature.NONE &&
                    NoValueChangeIfProBadgeVisible && ShowProBadge)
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
                if (value != _value)
                {
                    // A null from the control, such as a cleared selection, never overwrites or
                    // saves.
                    if (value != null)
                    {
                        if (ProFeature != Core.Services.Interface.LicenseFeature.NONE &&
                            NoValueChangeIfProBadgeVisible && ShowProBadge)
                        {
                            // do not set any combobox value even if selected if value is restricted by ProBadge
                            // instead of this show Get Pro sceen to get user to upgrade
                            if (ProBadgeCommand != null && ProBadgeCommand.CanExecute(null))
                                ProBadgeCommand.Execute(null);

                            // use dispatcher to restore the orginal value so the change are not triggered twice (using combobox value binding)
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Raising Value as -1 and then as the stored value makes the
                                // control move off the blocked choice and back to the original
                                // one.
                                var tempVal = _value;
                                _value = -1;
                                Update(nameof(Value));
                                _value = tempVal;
                                Update(nameof(Value));
                            }));
                            return;
                        }
                        _value = value;
                        SaveSetting();
                        Update(nameof(Value));
                        // Other parameters in the same section are refreshed only when a section
                        // is set.
                        if (!string.IsNullOrWhiteSpace((string)Section))
                        {
                            Messenger.Default.Send(new RefreshSettingsMessage((string)Section));
                        }
                    }
                }
            }
        }
    }
}
