using System;
using System.Collections.Generic;

using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class MasterScannerDetail
    {
        public MasterServiceScanner Scanner { get; set; }
        /// <summary>
        /// Counter reported for the named scanner.
        /// </summary>
        public Int64 Value { get; set; }
    }

    [Serializable]
    public class MasterScannerStatistics
    {
        /// <summary>
        /// Overall progress as a Double. The per-scanner counters are listed in Statistics.
        /// </summary>
        public Double Progress { get; set; }
        public List<MasterScannerDetail> Statistics { get; set; }
    }

    /// <summary>
    /// Represents the result of a call to GetStatus for properties with type T
    /// </summary>
    [Serializable]
    public class MasterServiceStatusResponse<T>: DefaultResponse
    {
        /// <summary>
        /// Service status of T.
        /// </summary>
        public T Statistics { get; set; }
    }
}
