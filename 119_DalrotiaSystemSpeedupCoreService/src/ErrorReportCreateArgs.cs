using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments containing informations about Identifier and Details.
    /// Used by ErrorReportCreateArgs Services.
    /// </summary>
    [Serializable]
    public class ErrorReportCreateArgs : DefaultArgs
    {
        /// <summary>
        /// Identifier of the module that have crashed
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Error Details.
        /// </summary>
        public string Details { get; set; }
    }
}
