/*
 * Describes an installed application by name, location, version, owning user and install scope,
 * with value equality over all five fields. The == operator handles references and nulls, then
 * defers to Equals. Same compares only name and version, so two installs of one version for
 * different users are Same but not equal. GetHashCode XORs the same five fields, so equal objects
 * get equal hashes.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public class AppInfo
    {
        public string DisplayName { get; set; }

        public string InstallLocation { get; set; }

        public string DisplayVersion { get; set; }

        public string UserSid { get; set; }

        public AppInstallScope AppInstallScope { get; set; }

        public static bool operator ==(AppInfo a, AppInfo b)
        {
            // The reference check comes first and covers the case where both are null, returning
            // true before any member is accessed.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // Casting to object avoids calling this operator recursively; if exactly one side is
            // null, the result is false.
            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(AppInfo a, AppInfo b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Compares display name and version of two AppInfos.  InstallLocation and user will not be
        /// considered for equality
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool Same(AppInfo p)
        {
            // If parameter is null, return false.
            if (p == (AppInfo)null)
            {
                return false;
            }

            // Return true if the fields match:
            bool result = (DisplayName == p.DisplayName) && (DisplayVersion == p.DisplayVersion);
            return result;
        }

        public override bool Equals(object obj)
        {
            var appInfo = obj as AppInfo;
            // Uses the overloaded ==, which returns through its ReferenceEquals or null branch, so
            // a null or non-AppInfo argument gives false without recursing into Equals.
            if (appInfo == (AppInfo)null)
            {
                return false;
            }

            if (DisplayName != appInfo.DisplayName)
            {
                return false;
            }

            if (InstallLocation != appInfo.InstallLocation)
            {
                return false;
            }

            if (AppInstallScope != appInfo.AppInstallScope)
            {
                return false;
            }

            if (DisplayVersion != appInfo.DisplayVersion)
            {
                return false;
            }

            if (UserSid != appInfo.UserSid)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // XOR of the five fields; null strings contribute 0 and the enum contributes its
            // integer value, so objects equal under Equals always hash alike.
            return (DisplayName?.GetHashCode() ?? 0)
                    ^ (InstallLocation?.GetHashCode() ?? 0)
                    ^ (UserSid?.GetHashCode() ?? 0)
                    ^ (DisplayVersion?.GetHashCode() ?? 0)
                    ^ (int)AppInstallScope;
        }

        public override string ToString()
        {
            // Machine-scope installs, and installs with no user SID, omit the user suffix. For
            // example, name X and version 1.2 give "X (1.2)". With user scope and SID S, the
            // result is "X (1.2) for user S".
            if (string.IsNullOrEmpty(UserSid) || AppInstallScope == AppInstallScope.Machine)
            {
                return DisplayName + " (" + DisplayVersion + ")";
            }

            return DisplayName + " (" + DisplayVersion + ")" + " for user " + UserSid;
        }
    }
}
