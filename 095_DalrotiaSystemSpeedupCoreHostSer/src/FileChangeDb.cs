/*
 * Holds a file path with the kind of change recorded for it.
 */
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class FileChangeDb
    {
        public WatcherChangeTypes Change { get; set; }
        public string FullFileName { get; set; }
    }
}
