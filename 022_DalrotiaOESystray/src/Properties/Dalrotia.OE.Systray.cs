namespace Dalrotia.OE.Systray.Properties
{
    using System.CodeDom.Compiler;
    using System.Configuration;

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public Settings()
        {
        }

        /// <summary>
        /// Gets the default instance of the settings object.
        /// </summary>
        public static Settings Default => defaultInstance;
    }
}
