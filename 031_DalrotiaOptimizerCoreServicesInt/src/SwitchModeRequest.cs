using System;
using Dalrotia.Optimizer.Common.Tools;
using System.Globalization;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class SwitchModeRequest : DefaultArgs
    {
        public SwitchModeRequest()
            : base()
        {
            // Leaves UILanguage null. Only the parameterized constructors fill it.
            PowerMode = PowerMode.Unknown;
            SchemeGuid = "";
            Permanent = false;
        }

        public SwitchModeRequest(PowerMode powerMode, string schemeGuid, bool permanent) : base()
        {
            PowerMode = powerMode;
            SchemeGuid = schemeGuid;
            Permanent = permanent;
            // Captures the calling thread's UI culture at the moment of construction, for example
            // "de-DE".
            UILanguage = CultureInfo.CurrentUICulture.Name;
        }

        public SwitchModeRequest(PowerMode powerMode, string schemeGuid, bool permanent, string uiLanguage)
            : base()
        {
            PowerMode = powerMode;
            SchemeGuid = schemeGuid;
            Permanent = permanent;
            UILanguage = uiLanguage;
        }

        /// <summary>
        /// The desired PowerMode.
        /// </summary>
        public PowerMode PowerMode { get; set; }

        /// <summary>
        /// A scheme guid if a PowerMode::Windows was set otherwise the value should be an empty string.
        /// </summary>
        public string SchemeGuid { get; set; }

        /// <summary>
        /// A flag which defines if the setting return to the last used mode after a system restart.
        /// </summary>
        public bool Permanent { get; set; }

        /// <summary>
        /// Current UI language (e.g. for error message translation)
        /// </summary>
        public string UILanguage { get; set; }
    }
}
