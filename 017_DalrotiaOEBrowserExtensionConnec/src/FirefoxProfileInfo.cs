/*
 * Reads a Firefox profiles ini file through a LockedIniFile that is disposed on return. It keeps
 * the sections whose names start with "Profile", picks the default one, and copies its IsRelative
 * and Path values into a new instance. The constructor is private, so GetDefaultProfileInfo is the
 * only way to get an instance.
 */
using System;
using System.Linq;

using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public class FirefoxProfileInfo
    {
        private const string ProfileSectionPrefix = "Profile";
        private const string DefaultKeyName = "Default";
        private const string IsRelativeKeyName = "IsRelative";
        private const string ProfilePathKeyName = "Path";

        private FirefoxProfileInfo()
        {
        }

        public bool IsRelative { get; private set; }
        public string Path { get; private set; }

        public static FirefoxProfileInfo GetDefaultProfileInfo(string profilesIniPath)
        {
            using (var lockedProfilesIni = new LockedIniFile(profilesIniPath))
            {
                var profileSections = lockedProfilesIni.ReadFileContent().
                    Where(section =>
                        section.Key.StartsWith(ProfileSectionPrefix)).
                    Select(p => p.Value).ToList();

                // A lone profile section is used even if it has no Default key. Otherwise exactly
                // one section must have Default equal to "1". Single throws when none or several
                // match, which includes the case of no Profile sections at all.
                var defaultProfileSection = profileSections.Count == 1
                    ? profileSections.First()
                    : profileSections.Single(
                        section =>
                            section.ContainsKey(DefaultKeyName) && section[DefaultKeyName] == "1");

                return new FirefoxProfileInfo
                {
                    IsRelative = defaultProfileSection[IsRelativeKeyName] == "1",
                    Path = defaultProfileSection[ProfilePathKeyName],
                };
            }
        }
    }
}
