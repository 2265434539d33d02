/*
 * Describes one registry change in file-watcher terms. The constructor that takes a TKeyInfo maps
 * its action to a WatcherChangeTypes value and rewrites kernel-style key paths into hive names,
 * and ToString builds a log line from the non-empty fields.
 */
using System;
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public class RegistryChangeEventArgs
    {
        public WatcherChangeTypes ChangeType { get; set; }
        public string KeyName { get; set; }
        public string ValueName { get; set; }
        public string OldKeyName { get; set; }
        public string OldValueName { get; set; }

        public RegistryChangeEventArgs()
        {
        }

        public RegistryChangeEventArgs(TKeyInfo info)
        {
            // Create and SetValue both become Created, and Delete and DeleteValue both become
            // Deleted; any other action leaves ChangeType at 0, which matches no named member.
            switch (info.action)
            {
                case RegAction.Create:
                    ChangeType = WatcherChangeTypes.Created;
                    break;
                case RegAction.Delete:
                    ChangeType = WatcherChangeTypes.Deleted;
                    break;
                case RegAction.SetValue:
                    ChangeType = WatcherChangeTypes.Created;
                    break;
                case RegAction.DeleteValue:
                    ChangeType = WatcherChangeTypes.Deleted;
                    break;
            }

            KeyName = ReparseAVIPBBPath(info.KeyName);
            ValueName = info.ValueName;
            // A missing old key name becomes an empty string rather than null.
            OldKeyName = ReparseAVIPBBPath(info.OldKeyName);
            OldValueName = info.OldValueName;
        }

        /// <summary>
        /// Replaces a leading \REGISTRY\MACHINE, \REGISTRY\CLASSES_ROOT or \REGISTRY\USER, matched
        /// ignoring case, with a lowercase hive name and keeps the rest, e.g.
        /// \REGISTRY\MACHINE\SOFTWARE\Foo gives hkey_local_machine\SOFTWARE\Foo. Null or blank
        /// input gives an empty string without logging; any other prefix is logged as invalid and
        /// also gives an empty string.
        /// </summary>
        protected string ReparseAVIPBBPath(string avipbbRegistryPath)
        {
            if (!string.IsNullOrWhiteSpace(avipbbRegistryPath))
            {
                const string machinePrefix = "\\REGISTRY\\MACHINE";
                const string classesRootPrefix = "\\REGISTRY\\CLASSES_ROOT";
                const string userPrefix = "\\REGISTRY\\USER";

                if (avipbbRegistryPath.StartsWith(machinePrefix, StringComparison.InvariantCultureIgnoreCase))
                    return "hkey_local_machine" + avipbbRegistryPath.Remove(0, machinePrefix.Length);

                if (avipbbRegistryPath.StartsWith(classesRootPrefix, StringComparison.InvariantCultureIgnoreCase))
                    return "hkey_classes_root" + avipbbRegistryPath.Remove(0, classesRootPrefix.Length);

                if (avipbbRegistryPath.StartsWith(userPrefix, StringComparison.InvariantCultureIgnoreCase))
                    return "hkey_users" + avipbbRegistryPath.Remove(0, userPrefix.Length);

                Log.Warning(LogModule.RegCleaner, "Invalid reg path detected: " + avipbbRegistryPath);
            }

            return "";
        }

        public override string ToString()
        {
            // Uses the same format as FileChangeEventArgs.ToString, e.g. "Deleted, KeyName:
            // hkey_users\S-1-5-18, ValueName: Run".
            string info = ChangeType.ToString();

            if (!string.IsNullOrEmpty(KeyName))
                info += ", KeyName: " + KeyName;

            if (!string.IsNullOrEmpty(ValueName))
                info += ", ValueName: " + ValueName;

            if (!string.IsNullOrEmpty(OldKeyName))
                info += ", OldKeyName: " + OldKeyName;

            if (!string.IsNullOrEmpty(OldValueName))
                info += ", OldValueName: " + OldValueName;
            
            return info;
        }
    }
}
