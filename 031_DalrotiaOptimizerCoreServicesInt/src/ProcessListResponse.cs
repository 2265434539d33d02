/*
 * Serializable reply listing processes, each with a name, an id and a usage value held as a
 * double. The list starts null and Response starts as Ok.
 */
using System;
using System.Collections.Generic;

using Dalrotia.Optimizer.Common.Tools;


namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class ProcessListResponse : DefaultResponse
    {
        public List<ProcessUsage> ProcessList { get; set; }
        public ProcessListResponse() : base() { }
    }

    [Serializable]
    public class ProcessUsage
    {
        public string ProcessName { get; set; }
        public double Usage { get; set; }
        public Int32 ProcessId { get; set; }
    }    
}
