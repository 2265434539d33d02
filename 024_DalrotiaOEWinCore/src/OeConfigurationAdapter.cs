namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Configuration;

    /// <summary>
    /// Implementation of the <see cref="IOeConfigurationAdapter"/>.
    /// </summary>
    public class OeConfigurationAdapter : IOeConfigurationAdapter
    {
        /// <summary>
        /// Event thrown when some configuration values have changed.
        /// </summary>
        public event EventHandler ConfigurationChanged;

        /// <summary>
        /// Refreshes the app settings section and notifies listeners.
        /// </summary>
        public void RefreshAppSettings()
        {
            // The section is refreshed before listeners are notified, so handlers that read
            // settings get the reloaded values.
            ConfigurationManager.RefreshSection("appSettings");
            // SafeInvoke is used because the event is null when no handler is attached.
            ConfigurationChanged.SafeInvoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets a specific setting out of the configuration.
        /// </summary>
        /// <param name="settingName">Name of the setting we want to get.</param>
        /// <returns>The setting value.</returns>
        public string GetAppSetting(string settingName)
        {
            // Values come from the shared settings accessor, not from ConfigurationManager
            // directly.
            return OeSharedSettingsAccessor.Instance.Get(settingName);
        }
    }
}
