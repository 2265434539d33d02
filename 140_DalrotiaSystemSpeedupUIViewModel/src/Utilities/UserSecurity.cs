using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.Utilities
{
    public class UserSecurity
    {
        private readonly WindowsIdentity _currentUser;
        private readonly WindowsPrincipal _currentPrincipal;

        public UserSecurity(WindowsIdentity userIdentity = null)
        {
            _currentUser = userIdentity == null ? WindowsIdentity.GetCurrent() : userIdentity;
            _currentPrincipal = new WindowsPrincipal(_currentUser);
        }

        /// <summary>
        /// Deny rules set directly on the item win outright; direct Allow rules beat inherited
        /// rules; inherited Allow counts only when no inherited Deny covers the same right.
        /// </summary>
        private bool HasFileOrDirectoryAccess(FileSystemRights right, AuthorizationRuleCollection acl)
        {
            var allow = false;
            var inheritedAllow = false;
            var inheritedDeny = false;

            // Rules must be read with SecurityIdentifier references, since each identity is cast
            // to that type for the role check.
            for (var i = 0; i < acl.Count; i++)
            {
                var currentRule = (FileSystemAccessRule)acl[i];

                // If the Deny right exists for the current user or a group the user belongs to: deny;
                // Else if the Allow right exists for the current user or a group the user belongs to: allow;
                // Else: deny
                if (_currentUser.User.Equals(currentRule.IdentityReference) ||
                    _currentPrincipal.IsInRole((SecurityIdentifier)currentRule.IdentityReference))
                {
                    if (currentRule.AccessControlType.Equals(AccessControlType.Deny))
                    {
                        // A Deny matches if it covers any bit of the requested right, since denying
                        // part of a combined right denies the right as a whole.
                        if ((currentRule.FileSystemRights & right) != 0)
                        {
                            // Special case - if the ACE is inherited, then check if it's applied for an existing Allow rule.
                            // In this case the Allow rule has priority, because it's applied for the closest parent.
                            if (currentRule.IsInherited)
                            {
                                inheritedDeny = true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else if (currentRule.AccessControlType.Equals(AccessControlType.Allow))
                    {
                        if ((currentRule.FileSystemRights & right) == right)
                        {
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
                }
            }

            if (allow)
            {
                return true;
            }

            if (inheritedAllow && !inheritedDeny)
            {
                return true;
            }

            // No matching rule at all means no access.
            return false;
        }

        /// <summary>
        /// Both overloads include explicit and inherited rules so the inheritance precedence above
        /// can be applied.
        /// </summary>
        public bool HasAccess(DirectoryInfo directory, FileSystemRights right)
        {
            var acl = directory.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
            return HasFileOrDirectoryAccess(right, acl);
        }

        public bool HasAccess(FileInfo file, FileSystemRights right)
        {
            var acl = file.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
            return HasFileOrDirectoryAccess(right, acl);
        }
    }
}
