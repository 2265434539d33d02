/*
 * Serializable replies for switching modes: SetModeResponse carries a progress string, and
 * SwitchServicesProgress carries a percentage and log lines.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;

using Newtonsoft.Json;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class SetModeResponse : DefaultResponse
    {
        public SetModeResponse()
        {
            // Set to empty rather than null, so readers can use Progress without a null check.
            Progress = "";
        }

        public SetModeResponse(string progress)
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
            // Overrides the Ok set by the base constructor, so a new progress object reads as
            // Invalid until its Response is assigned.
            Response = EResponse.Invalid;
            Percentage = 0;
            Log = new System.Collections.Generic.List<string>();
        }
    }
}
