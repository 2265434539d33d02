/*
 * Host settings contract adding a value-changed event whose handler receives the set arguments.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface ISettingsServiceHost : ISettingsServiceBase
    {
        event SettingsValueChangedEventHandler ValueChanged;
    }
}
