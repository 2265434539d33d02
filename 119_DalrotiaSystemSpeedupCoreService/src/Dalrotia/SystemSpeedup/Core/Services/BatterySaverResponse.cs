using System;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Services
{
    /// <summary>
    /// Reports whether battery saver is on; false is also the value when nothing was set.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Response containing the battery saver status.
    /// </summary>
    public class BatterySaverResponse : DefaultResponse
    {
        /// <summary>
        /// Gets or sets the isbatterysaverenabled status.
        /// </summary>
        public bool IsBatterySaverEnabled { get; set; }
    }
}
