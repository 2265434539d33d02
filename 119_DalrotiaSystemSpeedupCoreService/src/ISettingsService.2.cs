/*
 * Settings contract in which values are read and written through argument messages and ResetValues
 * resets them. ValueChanged is the event for changed values, and Root exposes a
 * SettingsServiceRoot that can be read and replaced.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using Infrastructure.Communication.Interface;

    #endregion

    #region SettingsService Interface.

    // The interface that encapsulates Settings.
    public interface ISettingsService
    {
        DefaultResponse Disconnect();
        SettingsServiceRoot Root { get; set; }

        DefaultResponse SetValue(SettingsSetArgs args);

         SettingsGetResponse GetValue(SettingsGetArgs args); 

        DefaultResponse ResetValues();

        event SettingsValueChangedEventHandler ValueChanged;
    }

    #endregion
}
