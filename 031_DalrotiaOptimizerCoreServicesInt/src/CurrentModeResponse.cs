using System;
using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Core.Services;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CurrentModeResponse : DefaultResponse
    {
        /// <summary>
        /// Defaults to Windows mode with no scheme GUID.
        /// </summary>
        public CurrentModeResponse() : base() { PowerMode = PowerMode.Windows; SchemeGuid = ""; }

        /// <summary>
        /// The current selected desired PowerMode if a PowerMode::Windows was set then SchemeGuid contains the desired guid.
        /// </summary>
        public PowerMode PowerMode { get; set; }

        /// <summary>
        /// A scheme guid if a PowerMode::Windows was set otherwise the value should be an empty string.
        /// </summary>
        public string SchemeGuid { get; set; }

        /// <summary>
        /// Typed as object, so its runtime type depends on the sender and on how the serializer
        /// restores it.
        /// </summary>
        public object ID { get; set; }
      }
}
