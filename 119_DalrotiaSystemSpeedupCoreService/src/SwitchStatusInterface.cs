/*
 * Power state switching: the request names a PowerState, whether the change is permanent and the
 * UI language. Responses report progress text, a percentage with log lines, or the current state.
 */
using System;
using System.Globalization;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class SwitchStateRequest : DefaultArgs
    {
        public PowerState PowerState { get; set; }
        public bool Permanent { get; set; }
        /// <summary>
        /// The initializer reads CultureInfo.CurrentUICulture on the constructing thread, for
        /// example "en-US", so the request carries the sender's language unless it is overwritten.
        /// </summary>
        public string UILanguage { get; set; } = CultureInfo.CurrentUICulture.Name;
    }

    [Serializable]
    public class SetModeResponse : DefaultResponse
    {
        public SetModeResponse() : base()
        {
            Progress = "";
        }

        public SetModeResponse(string progress) : base()
        {
            Progress = progress;
        }
        
        public string Progress { get; set; }
    }
    
    [Serializable]
    public class SwitchServicesProgress : DefaultResponse
    {
        public int Percentage;
        public System.Collections.Generic.List<string> Log;

        public SwitchServicesProgress() : base()
        {
            // Overrides the Ok set by DefaultResponse, so a fresh progress object reads as Invalid
            // until changed.
            Response = EResponse.Invalid;
            Percentage = 0;
            Log = new System.Collections.Generic.List<string>();
        }
    }

    [Serializable]
    public class CurrentStateResponse : DefaultResponse
    {
        public CurrentStateResponse() : base()
        {
            PowerState = PowerState.Balanced;
        }

        public PowerState PowerState { get; set; }
        public object ID { get; set; }
    }
}
