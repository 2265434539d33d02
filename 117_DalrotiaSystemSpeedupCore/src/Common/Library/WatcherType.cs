/*
 * Lists the two watcher kinds, File and Registry, used by ISystemChangesWatcher.Type.
 */
namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public enum WatcherType
    {
        File,
        Registry
    }
}
