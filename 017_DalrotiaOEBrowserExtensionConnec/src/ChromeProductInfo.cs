/*
 * Finds the Default Chrome profile under one user's local application data folder and reports
 * whether any of a list of extension ids is installed and enabled there. All paths are built from
 * the user sid through the IO wrapper. Installation is judged by the presence of an extension
 * folder, while activity comes from the "state" value under extensions.settings in the Preferences
 * and Secure Preferences JSON files. ExtensionIsInstalled does real work only when either file's
 * last-write time has moved past the stored timestamps, so repeated polling returns NoChange until
 * a file is rewritten.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public class ChromeProductInfo : IChromeProductInfo
    {
        /// <summary>
        /// Only the Default profile is examined, so extensions installed in other Chrome profiles
        /// are not seen.
        /// </summary>
        private const string DefaultProfileRelativePath = @"Google\Chrome\User Data\Default\";
        /// <summary>
        /// {0} takes an extension id; each installed extension has its own folder under this path.
        /// </summary>
        private const string ExtensionsRelativePath = @"Google\Chrome\User Data\Default\Extensions\{0}";
        private const string LocalDataBaseFileRelativePath = @"Google\Chrome\User Data\Default\Local Storage\chrome-extension_{0}_0.localstorage";

        private const string SecurePreferencesFileName = "Secure Preferences";
        private const string PreferencesFileName = "Preferences";

        private readonly ISystemIOWrapper systemIoWrapper;
        private readonly string userSid;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private string browserName;
        private string defaultUserDataPath;
        /// <summary>
        /// Starting at MinValue means the first call to HavePreferenceFilesChanged treats any real
        /// file time as newer and reports a change.
        /// </summary>
        private DateTime preferenceTimeStamp = DateTime.MinValue;
        private DateTime securePreferenceTimeStamp = DateTime.MinValue;

        /// <summary>
        /// Cleared after one read failure is logged, so later failures stay quiet; a successful
        /// state parse in GetExtensionState sets it again.
        /// </summary>
        private bool report = true;

        /// <summary>
        /// The user sid decides whose local application data folder every path in this class is
        /// resolved against.
        /// </summary>
        public ChromeProductInfo(ISystemIOWrapper systemIoWrapper, string userSid)
        {
            this.systemIoWrapper = systemIoWrapper;
            this.userSid = userSid;
        }

        /// <summary>
        /// Ids are tried in list order and the first existing local storage file wins; an empty
        /// list or no match gives an empty string.
        /// </summary>
        public string GetPathToDataBaseFile(List<string> extensionIds)
        {
            foreach (string extensionId in extensionIds)
            {
                string relativePath = string.Format(LocalDataBaseFileRelativePath, extensionId);
                string path = Path.Combine(systemIoWrapper.GetSpecialFolderPath(Environment.SpecialFolder.LocalApplicationData, userSid, true), relativePath);

                if (File.Exists(path))
                {
                    return path;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same first-match-in-order rule as GetPathToDataBaseFile, but it tests for the extension
        /// folder; an empty string means no id matched.
        /// </summary>
        public string GetGoogleChromeExtensionPath(List<string> extensionIds)
        {
            foreach (string extensionId in extensionIds)
            {
                string extensionPath = GetGoogleChromeExtensionPath(extensionId);
                if (!string.IsNullOrEmpty(extensionPath))
                {
                    return extensionPath;
                }
            }

            return string.Empty;
        }

        private string GetGoogleChromeExtensionPath(string extensionId)
        {
            string relativePath = string.Format(ExtensionsRelativePath, extensionId);
            string absolutePath = Path.Combine(systemIoWrapper.GetSpecialFolderPath(Environment.SpecialFolder.LocalApplicationData, userSid, true), relativePath);

            return systemIoWrapper.DirectoryExists(absolutePath) ? absolutePath : string.Empty;
        }

        public bool IsAbsCompatible()
        {
            // Needs both a Chrome installation and an existing Default profile folder.
            return BrowserInfo.Instance.BrowserIsInstalled(Browser.GoogleChrome) && systemIoWrapper.DirectoryExists(GetDefaultUserDataPath());
        }

        public ExtensionInstallState ExtensionIsInstalled(List<string> extensionIds)
        {
            // HavePreferenceFilesChanged has already stored the new timestamps at this point, so
            // if this pass returns Unknown, the next call returns NoChange until Chrome writes a
            // file again.
            if(!HavePreferenceFilesChanged())
            {
                return ExtensionInstallState.NoChange;
            }

            ExtensionActiveState extensionActiveState = IsExtensionActive(extensionIds);

            if(extensionActiveState == ExtensionActiveState.Unknown)
            {
                return ExtensionInstallState.Unknown;
            }
            
            // Any id with a folder is enough, and the Active result may come from a different id
            // than the one whose folder exists.
            if(extensionIds.Any(extensionId => ExtensionIsInstalled(extensionId) == ExtensionInstallState.Installed)
                && extensionActiveState == ExtensionActiveState.Active)
            {
                return ExtensionInstallState.Installed;
            }

            return ExtensionInstallState.NotInstalled;
        }

        private bool HavePreferenceFilesChanged()
        {
            DateTime preferenceFileTimeStamp = GetLastWriteTimeStamp(PreferencesFileName);
            DateTime securePreferenceFileTimeStamp = GetLastWriteTimeStamp(SecurePreferencesFileName);

            // A newer time on either file counts as a change, and both stored timestamps are
            // updated together.
            if(preferenceFileTimeStamp > preferenceTimeStamp || securePreferenceFileTimeStamp > securePreferenceTimeStamp)
            {

                preferenceTimeStamp = preferenceFileTimeStamp;
                securePreferenceTimeStamp = securePreferenceFileTimeStamp;

                return true;
            }

            return false;
        }

        private ExtensionInstallState ExtensionIsInstalled(string extensionId)
        {
            string relativePath = string.Format(ExtensionsRelativePath, extensionId);
            string absolutePath = Path.Combine(systemIoWrapper.GetSpecialFolderPath(Environment.SpecialFolder.LocalApplicationData, userSid, true), relativePath);

            // IsAbsCompatible is called again for every id, so a missing Chrome install or profile
            // folder makes each id NotInstalled.
            return systemIoWrapper.DirectoryExists(absolutePath) && IsAbsCompatible() ? ExtensionInstallState.Installed : ExtensionInstallState.NotInstalled;
        }

        public ExtensionActiveState IsExtensionActive(List<string> chromeExtensionIds)
        {
            // NotActive is returned only when both files are absent; otherwise both files are
            // read.
            if(!PreferencesFileExists(SecurePreferencesFileName) && !PreferencesFileExists(PreferencesFileName))
            {
                return ExtensionActiveState.NotActive;
            }

            JsonObject preferencesContent = ReadPreferenceFromFile(PreferencesFileName);
            JsonObject securePreferencesContent = ReadPreferenceFromFile(SecurePreferencesFileName);

            // Both documents must parse; a failure reading either one makes the whole result
            // Unknown.
            if(preferencesContent == null || securePreferencesContent == null)
            {
                return ExtensionActiveState.Unknown;
            }

            // Active takes precedence over Unknown, and Unknown over NotActive. For example,
            // [NotActive, Unknown] gives Unknown and [Unknown, Active] gives Active. An empty id
            // list gives NotActive.
            List<ExtensionActiveState> pairStates = chromeExtensionIds.Select(extensionId => CheckExtensionStateForExtensionId(extensionId, preferencesContent, securePreferencesContent)).ToList();

            if(pairStates.Contains(ExtensionActiveState.Active))
            {
                return ExtensionActiveState.Active;
            }

            if(pairStates.Contains(ExtensionActiveState.Unknown ))
            {
                return ExtensionActiveState.Unknown;
            }

            return ExtensionActiveState.NotActive;
        }

        public string GetDefaultUserDataPath()
        {
            // Computed once and cached, since the sid is fixed at construction.
            if(defaultUserDataPath == null)
            {
                defaultUserDataPath = Path.Combine(systemIoWrapper.GetSpecialFolderPath(Environment.SpecialFolder.LocalApplicationData, userSid, true), DefaultProfileRelativePath);
            }
            
            return defaultUserDataPath;
        }

        private ExtensionActiveState CheckExtensionStateForExtensionId(string extensionId, JsonObject preferencesContent, JsonObject securePreferencesContent)
        {
            // Secure Preferences is consulted only when Preferences lacks the extensions or
            // extensions.settings section.
            ExtensionActiveState extensionStateForExtensionId = GetExtensionState(extensionId, preferencesContent);

            if(extensionStateForExtensionId == ExtensionActiveState.Unknown)
            {
                extensionStateForExtensionId = GetExtensionState(extensionId, securePreferencesContent);
            }

            return extensionStateForExtensionId;
        }

        private ExtensionActiveState GetExtensionState(string extensionId, JsonObject preferences)
        {
            JsonObject extensions = preferences.Object("extensions");
            if(extensions == null)
            {
                return ExtensionActiveState.Unknown;
            }

            JsonObject settings = extensions.Object("settings");
            if(settings == null)
            {
                return ExtensionActiveState.Unknown;
            }

            // An id with no entry is NotActive rather than Unknown, so the Secure Preferences
            // fallback is not used for it.
            JsonObject securePreferences = settings.Object(extensionId);
            if(securePreferences == null)
            {
                return ExtensionActiveState.NotActive;
            }

            int extensionStateFlag = 0;
            // The state is read as a string; a missing or non-integer value counts as NotActive.
            if(!int.TryParse(securePreferences.Get("state"), out extensionStateFlag))
            {
                return ExtensionActiveState.NotActive;
            }

            report = true;

            // Only the value 1 means Active; for example, 0 gives NotActive.
            return extensionStateFlag == 1 ? ExtensionActiveState.Active : ExtensionActiveState.NotActive;
        }

        private bool PreferencesFileExists(string preferencesFileName)
        {
            string preferencesPath = Path.Combine(GetDefaultUserDataPath(), preferencesFileName);
            return systemIoWrapper.FileExists(preferencesPath);
        }

        private DateTime GetLastWriteTimeStamp(string preferencesFileName)
        {
            string preferencesPath = Path.Combine(GetDefaultUserDataPath(), preferencesFileName);
            return systemIoWrapper.GetLastWriteTime(preferencesPath);
        }

        private JsonObject ReadPreferenceFromFile(string preferencesFileName)
        {
            try
            {
                string preferencesPath = Path.Combine(GetDefaultUserDataPath(), preferencesFileName);
                // Any exception from reading or deserializing is caught below, and the method
                // returns null.
                return JsonSerializer.DeserializeFromString<JsonObject>(systemIoWrapper.ReadAllText(preferencesPath));
            }
            catch(Exception e)
            {
                // Logs only the first failure until a later successful parse re-arms the flag.
                if(report)
                {
                    logger.Value.Warn("Could not read state flag from {0}: {1}", preferencesFileName, e);
                    report = false;
                }
            }
            return null;
        }

        public string GetBrowserName()
        {
            // The name is cached, but the lookup repeats for as long as it returns null or an
            // empty string.
            if(string.IsNullOrEmpty(browserName))
            {
                browserName = BrowserInfo.Instance.GetNameOf(Browser.GoogleChrome);
            }

            return browserName;
        }
    }
}
