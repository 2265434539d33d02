using System;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// This interface provides access to the configuration.
    /// </summary>
    public interface IOeConfigurationAdapter
    {
        /// <summary>
        /// Fires when app settings are changed.
        /// </summary>
        event EventHandler ConfigurationChanged;

        /// <summary>
        /// Refreshes cached application settings.
        /// </summary>
        void RefreshAppSettings();

        /// <summary>
        /// Gets the value of a specified application setting
        /// </summary>
        /// <param name="settingName">The name of the setting</param>
        /// <returns>The setting value.</returns>
        string GetAppSetting(string settingName);        
    }
}
