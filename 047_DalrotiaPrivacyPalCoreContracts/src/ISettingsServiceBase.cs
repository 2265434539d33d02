/*
 * Shared settings contract to set, get and reset values under a settable root, which selects
 * machine or user scope.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface ISettingsServiceBase
    {
        SettingsServiceRoot Root { get; set; }

        DefaultResponse SetValue(SettingsSetArgs args);

        SettingsGetResponse GetValue(SettingsGetArgs args);

        DefaultResponse ResetValues();
    }
}
