/*
 * Reports a flagged boot duration under the boot_time_increased event type, with the value as its
 * single boot_time parameter.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Analyzer
{
    class BootTimeAnalyzerEventArgs : AnalyzerEventArgs
    {
        public override string EventType { get { return "boot_time_increased"; } }
        public uint BootTime { get; set; }

        public override Dictionary<string, string> GetParameters()
        {
            return new Dictionary<string, string>
            {
                { "boot_time", BootTime.ToString() }
            };
        }
    }
}
