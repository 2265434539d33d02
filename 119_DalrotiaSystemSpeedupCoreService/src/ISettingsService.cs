
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Provides functionality to handle settings.
    /// </summary>
    public interface ISettingsServiceBase
    {
        /// <summary>
        /// Root of the settings tree.
        /// </summary>
        SettingsServiceRoot Root
        {
            get;
            set;
        }

        /// <summary>
        /// Sets a setting.
        /// </summary>
        DefaultResponse SetValue(SettingsSetArgs args);

        /// <summary>
        /// Gets a setting.
        /// </summary>
        SettingsGetResponse GetValue(SettingsGetArgs args);

        /// <summary>
        /// Resets settings to their default state.
        /// </summary>
        DefaultResponse ResetValues();

        /// <summary>
        /// Holds event fired when a setting has changed.
        /// </summary>
        event SettingsValueChangedEventHandler ValueChanged;
    }

    /// <summary>
    /// Host loads the settings before serving requests.
    /// </summary>
    public interface ISettingsServiceHost : ISettingsServiceBase
    {
        DefaultResponse Init();
    }
}
