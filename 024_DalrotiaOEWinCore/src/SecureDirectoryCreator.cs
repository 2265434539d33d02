/*
 * Creates uniquely named directories under the product's temp directory with an explicit access
 * list. Inheritance from the parent is cut off, and LocalSystem and the built-in Administrators
 * group get full control. CreateForUser also grants one user SID read and execute rights. Every
 * call builds a fresh DirectorySecurity and creates the directory with it in one step.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(ISecureDirectoryCreator))]
    public class SecureDirectoryCreator : ISecureDirectoryCreator
    {
        private readonly IOeProductInfo oeProductInfo;

        [ImportingConstructor]
        public SecureDirectoryCreator(IOeProductInfo oeProductInfo)
        {
            this.oeProductInfo = oeProductInfo;
        }

        public DirectoryInfo Create()
        {
            var directorySecurity = CreateDirectorySecurity();

            // A null subPath places the new directory directly in the temp directory.
            return CreateDirectory(directorySecurity, null);
        }

        public DirectoryInfo CreateForUser(string userSid, string subPath)
        {
            var directorySecurity = CreateDirectorySecurity();

            // The user rule is added on top of the two full-control rules.
            AddSafeAccessRulesForUserSid(directorySecurity, userSid);

            return CreateDirectory(directorySecurity, subPath);
        }

        private DirectorySecurity CreateDirectorySecurity()
        {
            var directorySecurity = new DirectorySecurity();
            // This must run before any rules are added, because it purges existing rules and turns
            // on inheritance protection.
            RemoveExistingAccessRules(directorySecurity);

            var systemSidFullControlRule = CreateLocalSystemFullControlRule();
            directorySecurity.AddAccessRule(systemSidFullControlRule);

            var administratorsSidFullControlRule = CreateAdminsFullControlRule();
            directorySecurity.AddAccessRule(administratorsSidFullControlRule);

            return directorySecurity;
        }

        private DirectoryInfo CreateDirectory(DirectorySecurity directorySecurity, string subPath)
        {
            var subDirectoryPath = string.IsNullOrEmpty(subPath)
                ? oeProductInfo.TempDirectory
                : Path.Combine(oeProductInfo.TempDirectory, subPath);
            var path = Path.Combine(subDirectoryPath, Guid.NewGuid().ToString());
            return Directory.CreateDirectory(path, directorySecurity);
        }

        private FileSystemAccessRule CreateAdminsFullControlRule()
        {
            var administratorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

            // The object and container inherit flags make the rule also apply to files and
            // subdirectories created inside.
            return new FileSystemAccessRule(
                administratorsSid,
                FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Allow);
        }

        private FileSystemAccessRule CreateLocalSystemFullControlRule()
        {
            var systemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);

            return new FileSystemAccessRule(
                systemSid,
                FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Allow);
        }

        private void AddSafeAccessRulesForUserSid(DirectorySecurity directorySecurity, string userSid)
        {
            // A null or empty SID adds no user rule, which leaves only the two full-control rules.
            if (string.IsNullOrEmpty(userSid) || IsUserSidAlreadyIncluded(userSid))
            {
                return;
            }
            var userSidReadAndExecuteRule = CreateUserReadAndExecuteRule(userSid);
            directorySecurity.AddAccessRule(userSidReadAndExecuteRule);
        }

        private FileSystemAccessRule CreateUserReadAndExecuteRule(string userSid)
        {
            // Throws ArgumentException for a string that is not in valid SID form.
            var sid = new SecurityIdentifier(userSid);

            return new FileSystemAccessRule(
                sid,
                FileSystemRights.ReadAndExecute,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Allow);
        }

        private bool IsUserSidAlreadyIncluded(string userSid)
        {
            // Compares the given string case-insensitively with the enum member names
            // LocalSystemSid and BuiltinAdministratorsSid. A match with either name skips the user
            // rule.
            return userSid.Equals(
                WellKnownSidType.LocalSystemSid.ToString(),
                StringComparison.InvariantCultureIgnoreCase) ||
                   userSid.Equals(
                WellKnownSidType.BuiltinAdministratorsSid.ToString(),
                StringComparison.InvariantCultureIgnoreCase);
        }

        private void RemoveExistingAccessRules(DirectorySecurity directorySecurity)
        {
            // Reads both explicit and inherited rules, with identities given as NTAccount names.
            var existingRules = directorySecurity.GetAccessRules(true, true, typeof(NTAccount));
            // Protects the list from parent inheritance and discards inherited rules instead of
            // copying them.
            directorySecurity.SetAccessRuleProtection(true, false);

            foreach (FileSystemAccessRule rule in existingRules)
            {
                // Purges every rule for each identity found, so the list is empty before the new
                // rules are added.
                directorySecurity.PurgeAccessRules(rule.IdentityReference);
            }
        }
    }
}
