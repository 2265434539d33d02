namespace Dalrotia.OE.WinCore.Utility
{
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Security.AccessControl;
    using System.Security.Principal;

    /// <summary>
    /// Class that encapulates logic to deal with file access rights of a file
    /// </summary>
    public static class FileAccessRights
    {
        /// <summary>
        /// Determines whether the specified SID type has the file access rights.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="sidType">Type of the SID.</param>
        /// <param name="fileSystemRights">The file system rights.</param>
        /// <returns>
        /// <c>true</c> if the specified file path has access rights; otherwise,  <c>false</c>.
        /// </returns>
        public static bool HasAccessRights(string filePath, WellKnownSidType sidType, FileSystemRights fileSystemRights)
        {
            // Only explicit and inherited rules keyed by SID are examined; rules for identities
            // that cannot be mapped to a SID are skipped.
            foreach (var rule in File.GetAccessControl(filePath)
                                     .GetAccessRules(true, true, typeof(SecurityIdentifier))
                                     .OfType<FileSystemAccessRule>()
                                     .Where(r => r.IdentityReference is SecurityIdentifier))
            {
                var sid = rule.IdentityReference as SecurityIdentifier;
                // A single rule must grant every requested right, so asking for Read is not met by
                // a rule granting only ReadData. Deny rules are never weighed, so a matching Allow
                // returns true even when a Deny also applies.
                if (sid != null && sid.IsWellKnown(sidType) && rule.AccessControlType == AccessControlType.Allow &&
                    (rule.FileSystemRights & fileSystemRights) == fileSystemRights)
                {
                    return true;
                }
            }

            // Also reached when the ACL has no rules at all.
            return false;
        }

        /// <summary>
        /// Removes all file system rights from sids that are not of the specified type.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="excludeSidTypes">The sid types that should be not removed.</param>
        public static void RemoveAccessRights(string path, WellKnownSidType[] excludeSidTypes)
        {
            var isDirectory = IsDirectory(path);
            var fs = (isDirectory) ? (FileSystemSecurity)Directory.GetAccessControl(path) : File.GetAccessControl(path);
            // The rules are read before inheritance is cut, so the loop below still sees the
            // inherited entries that are about to be dropped.
            var accessRules = fs.GetAccessRules(true, true, typeof(SecurityIdentifier));

            // Protecting the ACL without keeping copies drops every inherited rule; the loop then
            // adds back only the inherited ones that should survive.
            RemoveInheritedAccessRights(fs);

            foreach (var rule in accessRules.OfType<FileSystemAccessRule>()
                                            .Where(r => r.IdentityReference is SecurityIdentifier))
            {
                var sid = rule.IdentityReference as SecurityIdentifier;
                // Deny rules are always kept, whatever their SID, so this only ever narrows
                // access.
                var isAllowed = rule.AccessControlType == AccessControlType.Deny ||
                                IsSidOfType(sid, excludeSidTypes);

                // An inherited rule that is kept becomes an explicit rule on this object once
                // added back, because inheritance is now blocked.
                if (rule.IsInherited && isAllowed)
                {
                    fs.AddAccessRule(rule);
                }
                else if (!rule.IsInherited && !isAllowed)
                {
                    // Explicit Allow rules for SIDs outside the excluded types are removed;
                    // inherited ones need no removal since protection already dropped them.
                    fs.RemoveAccessRule(rule);
                }
            }

            // Nothing is written until here, so any failure above leaves the object unchanged.
            if (isDirectory)
            {
                Directory.SetAccessControl(path, fs as DirectorySecurity);
            }
            else
            {
                File.SetAccessControl(path, fs as FileSecurity);
            }
        }

        /// <summary>
        /// Adds the given read permissions to all users (to the built-in Users SID).
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public static void AddReadAccessToAllUsers(string filePath)
        {
            var fileSecurity = File.GetAccessControl(filePath);
            fileSecurity.AddAccessRule(
                new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    FileSystemRights.Read,
                    AccessControlType.Allow));

            // Only an entry on this file is added; existing rules stay untouched.
            File.SetAccessControl(filePath, fileSecurity);
        }

        /// <summary>
        /// Adds the given read access to all users to the directory path recursively.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public static void AddDirectoryReadAccessToAllUsers(string filePath)
        {
            // ObjectInherit without ContainerInherit passes the rule to files in the folder and
            // its subfolders' files through inheritance, but not to the subfolders themselves.
            var directorySecurity = Directory.GetAccessControl(filePath);
            directorySecurity.AddAccessRule(
                new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    FileSystemRights.Read,
                    InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));

            Directory.SetAccessControl(filePath, directorySecurity);
        }

        /// <summary>
        /// Adds the full access to all users.
        /// </summary>
        /// <param name="fileSecurity">The file security.</param>
        /// <returns>The modified file security entry</returns>
        public static FileSecurity AddFullAccessToAllUsers(FileSecurity fileSecurity)
        {
            // Only the passed security object is changed; the caller must apply it to a file for
            // it to take effect.
            fileSecurity.AddAccessRule(
                    new FileSystemAccessRule(
                        new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                        FileSystemRights.FullControl,
                        AccessControlType.Allow));

            return fileSecurity;
        }

        private static bool IsSidOfType(SecurityIdentifier sid, System.Collections.Generic.IEnumerable<WellKnownSidType> excludeSidTypes)
        {
            // True if the SID matches any listed type; an empty list matches none, so every
            // non-Deny rule would be removed.
            return excludeSidTypes.Any(sid.IsWellKnown);
        }

        private static void RemoveInheritedAccessRights(FileSystemSecurity fileSecurity)
        {
            // Protects the ACL from inheritance without copying inherited rules in as explicit
            // ones.
            fileSecurity.SetAccessRuleProtection(true, false);
        }

        private static bool IsDirectory(string path)
        {
            // Throws if the path does not exist, before any ACL is read.
            return (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
        }
    }
}
