using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class ProcessListResponse : DefaultResponse
    {
        public List<ProcessUsage> ProcessList { get; set; }
    }

    [System.Serializable]
    public class ProcessUsage
    {
        public string ProcessName { get; set; }
        /// <summary>
        /// A double whose scale is set by the service.
        /// </summary>
        public double Usage { get; set; }
        public int ProcessId { get; set; }
    }
}
