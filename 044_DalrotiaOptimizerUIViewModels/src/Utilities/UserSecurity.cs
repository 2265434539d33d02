using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Dalrotia.Optimizer.UI.ViewModels.Utilities
{
    /// <summary>
    /// Works out whether a Windows user, by default the current process user, has given file system
    /// rights from the object's access rules, checking both the user's own SID and group
    /// membership.
    /// </summary>
    public class UserSecurity
    {
        private readonly WindowsIdentity _currentUser;
        private readonly WindowsPrincipal _currentPrincipal;

        public UserSecurity(WindowsIdentity userIdentity = null)
        {
            _currentUser = userIdentity ?? WindowsIdentity.GetCurrent();
            _currentPrincipal = new WindowsPrincipal(_currentUser);
        }

        /// <summary>
        /// Checks file or directory access
        /// </summary>
        /// <param name="right">access right to be verified</param>
        /// <param name="acl">Access control list</param>
        /// <returns>true if access is granted otherwise false</returns>
        private bool HasFileOrDirectoryAccess(FileSystemRights right, AuthorizationRuleCollection acl)
        {
            // Rules that match the user directly and rules that are inherited are tracked apart,
            // since an explicit rule outranks an inherited one.
            var allow = false;
            var inheritedAllow = false;
            var inheritedDeny = false;

            for (var i = 0; i < acl.Count; i++)
            {
                var currentRule = (FileSystemAccessRule) acl[i];

                // Rules for other identities are skipped; the cast holds because the rules are
                // always read as SecurityIdentifier.
                if (!_currentUser.User.Equals(currentRule.IdentityReference) &&
                    !_currentPrincipal.IsInRole((SecurityIdentifier) currentRule.IdentityReference))
                {
                    continue;
                }

                if (currentRule.AccessControlType.Equals(AccessControlType.Deny))
                {
                    // A deny counts if it covers any requested bit, since denying part of the
                    // right denies the right as a whole.
                    if ((currentRule.FileSystemRights & right) == 0)
                    {
                        continue;
                    }

                    if (currentRule.IsInherited)
                    {
                        inheritedDeny = true;
                    }
                    else
                    {
                        // An explicit deny for any part of the right wins straight away over any allow.
                        return false;
                    }
                }
                else if (currentRule.AccessControlType.Equals(AccessControlType.Allow))
                {
                    if ((currentRule.FileSystemRights & right) != right)
                    {
                        continue;
                    }
                    if (currentRule.IsInherited)
                    {
                        inheritedAllow = true;
                    }
                    else
                    {
                        allow = true;
                    }
                }
            }

            if (allow)
            {
                return true;
            }

            // Without an explicit allow, an inherited allow grants access only when no inherited
            // deny covers the right; no matching rule at all means no access.
            if (inheritedAllow && !inheritedDeny)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks rights on given directory
        /// </summary>
        /// <param name="directory">DirectoryInfo to be checked</param>
        /// <param name="right">FileSystemRights - rights to be checked</param>
        /// <returns>true if access is granted, otherwise false</returns>
        public bool HasAccess(DirectoryInfo directory, FileSystemRights right)
        {
            var acl = directory.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
            return HasFileOrDirectoryAccess(right, acl);
        }

        /// <summary>
        /// Checks rights on given file
        /// </summary>
        /// <param name="file">FileInfo to be checked</param>
        /// <param name="right">FileSystemRights - rights to be checked</param>
        /// <returns>true if access is granted, otherwise false</returns>
        public bool HasAccess(FileInfo file, FileSystemRights right)
        {
            var acl = file.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
            return HasFileOrDirectoryAccess(right, acl);
        }
    }
}
