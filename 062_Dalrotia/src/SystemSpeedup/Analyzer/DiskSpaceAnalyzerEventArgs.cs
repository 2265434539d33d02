/*
 * Reports low free space, carrying the byte count and whether it refers to the system drive alone
 * or to all fixed drives, both as strings.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Analyzer
{
    class DiskSpaceAnalyzerEventArgs : AnalyzerEventArgs
    {
        public override string EventType { get { return "lack_of_disk_space"; } }
        public long AvailableFreeSpace { get; set; }
        public bool SystemDrive { get; set; }

        public override Dictionary<string, string> GetParameters()
        {
            return new Dictionary<string, string>
            {
                { "available_free_space", AvailableFreeSpace.ToString() },
                { "system_drive", SystemDrive.ToString() }
            };
        }
    }
}
