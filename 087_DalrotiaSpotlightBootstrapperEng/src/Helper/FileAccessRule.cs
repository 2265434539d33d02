/*
 * Immutable pair of a well-known Windows SID type and the file-system rights to grant it.
 * SecureDirectory turns each pair into one allow rule.
 */
using System.Security.AccessControl;
using System.Security.Principal;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    public struct FileAccessRule
    {
        public FileAccessRule(WellKnownSidType sid, FileSystemRights rights)
        {
            Sid = sid;
            Rights = rights;
        }

        public WellKnownSidType Sid { get; }

        public FileSystemRights Rights { get; }
    }
}
