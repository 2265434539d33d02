/*
 * Request to change the power mode, carrying a scheme GUID string, a Permanent flag and a UI
 * language name; its three constructors differ in how the language is set.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class SwitchModeRequest : DefaultArgs
    {
        public SwitchModeRequest()
        {
            // Defaults to the Unknown mode, an empty scheme and a non-permanent switch; UILanguage
            // is not set here, so it stays null until assigned.
            PowerMode = PowerMode.Unknown;
            SchemeGuid = "";
            Permanent = false;
        }

        public SwitchModeRequest(PowerMode powerMode, string schemeGuid, bool permanent)
        {
            PowerMode = powerMode;
            SchemeGuid = schemeGuid;
            Permanent = permanent;
            // Captures the calling thread's current UI culture name, such as "en-US", at the
            // moment of construction.
            UILanguage = System.Globalization.CultureInfo.CurrentUICulture.Name;
        }

        public SwitchModeRequest(PowerMode powerMode, string schemeGuid, bool permanent, string uiLanguage)
        {
            PowerMode = powerMode;
            SchemeGuid = schemeGuid;
            Permanent = permanent;
            UILanguage = uiLanguage;
        }

        public PowerMode PowerMode { get; set; }
        public string SchemeGuid { get; set; }
        public bool Permanent { get; set; }
        public string UILanguage { get; set; }
    }
}
