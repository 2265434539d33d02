/*
 * Describes a watcher: its file-or-registry kind, enabled flag and watched path.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public interface ISystemChangesWatcher
    {
        WatcherType Type { get; set; }
        bool Enabled { get; set; }
        string Path { get; set; }
    }
}
