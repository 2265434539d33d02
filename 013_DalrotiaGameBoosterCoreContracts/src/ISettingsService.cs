/*
 * Settings store addressed by section and key strings. Reads and writes go through args objects,
 * IsSettingSet checks a key against a default, and ValueChanged reports changes.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface ISettingsService
    {
        DefaultResponse Disconnect();
        SettingsServiceRoot Root { get; set; }
        DefaultResponse SetValue(SettingsSetArgs args);
        SettingsGetResponse GetValue(SettingsGetArgs args);
        DefaultResponse ResetValues();

        event SettingsValueChangedEventHandler ValueChanged;
        bool IsSettingSet(string settingSection, string settingKey, string defaultValue);
    }
}
