using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Starts a scan in the chosen mode and inherits the session id.
    /// </summary>
    [Serializable]
    public class MasterServiceStartScanArgs : MasterServiceStartArgs
    {
        /// <summary>
        /// Scanner mode for this scan.
        /// </summary>
        public MasterScannerMode Mode { get; set; }
    }

    /// <summary>
    /// Base for master service requests that carry a session id.
    /// </summary>
    [Serializable]
    public class MasterServiceStartArgs : DefaultArgs
    {
        /// <summary>
        /// Identifier of Speed Up session for IHM purposes
        /// </summary>
        public int SessionId { get; set; }
    }
}
