/*
 * Carries one file system change as plain settable properties, filled by FileChangesWatcher from a
 * FileSystemWatcher notification; OldName and OldFullPath are set only for renames.
 */
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public class FileChangeEventArgs
    {
        public WatcherChangeTypes ChangeType { get; set; }
        public string Name { get; set; }
        public string FullPath { get; set; }

        public string OldName { get; set; }
        public string OldFullPath { get; set; }

        public override string ToString()
        {
            // Starts with the change type and appends only the non-empty fields, e.g. "Created,
            // Name: a.txt, FullPath: C:\a.txt".
            string info = ChangeType.ToString();
            
            if (!string.IsNullOrEmpty(Name))
                info += ", Name: " + Name;

            if (!string.IsNullOrEmpty(FullPath))
                info += ", FullPath: " + FullPath;

            if (!string.IsNullOrEmpty(OldName))
                info += ", OldName: " + OldName;

            if (!string.IsNullOrEmpty(OldFullPath))
                info += ", OldFullPath: " + OldFullPath;
            
            return info;
        }
    }
}
