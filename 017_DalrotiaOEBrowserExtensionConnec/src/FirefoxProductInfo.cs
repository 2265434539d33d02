/*
 * Reports, for the user identified by a SID, whether a given Firefox extension is installed and
 * active in the default profile. It finds the profile through profiles.ini or a "*.default"
 * folder, then checks the extension's files and the profile's extensions.json.
 * ExtensionIsInstalled first checks a last-write-time watermark on extensions.json, reads and
 * parses the file only when that time has moved forward, and folds the per-id results into one
 * state. The report flag is shared by all warning sites, so a run of failures logs only its first
 * warning until a successful read clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public class FirefoxProductInfo : IFirefoxProductInfo
    {
        private const string MozillaRelativePath = "Mozilla";
        private const string FirefoxRelativePath = @"Mozilla\Firefox";
        private const string ProfilesRelativePath = @"Mozilla\Firefox\Profiles";
        private readonly ISystemIOWrapper systemIoWrapper;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly string userSid;
        private string browserName;
        private string appDataPath;
        /// <summary>
        /// Starts at MinValue, so the first check counts any existing file as changed.
        /// </summary>
        private DateTime extensionsJsonTimeStamp = DateTime.MinValue;
        /// <summary>
        /// Shared by IsExtensionActive, ReadExtensionsJsonFromFile and GetDefaultProfilePath. It is
        /// set false after a warning and set true only by a successful file read.
        /// </summary>
        private bool report = true;

        public FirefoxProductInfo(ISystemIOWrapper systemIoWrapper, string userSid)
        {
            this.systemIoWrapper = systemIoWrapper;
            this.userSid = userSid;
        }

        public bool IsAbsCompatible()
        {
            var browserVersion = BrowserInfo.Instance.GetVersionOf(Browser.Firefox);
            int version;
            // Only the major part before the first dot counts. "52.0.1" gives 52 and passes,
            // "25.0" gives 25 and fails, and a non-numeric major part fails.
            return !string.IsNullOrEmpty(browserVersion) && int.TryParse(browserVersion.Split('.')[0], out version) && version > 25;
        }

        public string GetMozillaPath()
        {
            return Path.Combine(GetApplicationDataPath(), MozillaRelativePath);
        }

        public string GetFirefoxPath()
        {
            return Path.Combine(GetApplicationDataPath(), FirefoxRelativePath);
        }

        public string GetProfilesRootPath()
        {
            return Path.Combine(GetApplicationDataPath(), ProfilesRelativePath);
        }

        public string GetProfilesConfigFilePath()
        {
            return Path.Combine(GetFirefoxPath(), "profiles.ini");
        }

        public string GetAbsExtensionPath(string extensionId)
        {
            try
            {
                // A null profile and any exception both yield an empty string rather than a path.
                var defaultAufsProfilePath = GetDefaultProfilePath();
                if (defaultAufsProfilePath == null)
                {
                    return string.Empty;
                }
                return Path.Combine(Path.Combine(defaultAufsProfilePath, "extensions"), extensionId);
            }
            catch
            {
                return string.Empty;
            }
        }

        public ExtensionActiveState IsExtensionActive(string extensionId, string extensionsJson)
        {
            var jsonObject = JsonSerializer.DeserializeFromString(extensionsJson, typeof(JsonObject)) as JsonObject;
            if (jsonObject != null)
            {
                try
                {
                    // Matches the first addon object that holds the id as the value of any of its
                    // properties, not only its id field.
                    var extension = jsonObject.ArrayObjects("addons").Find(e => e.ContainsValue(extensionId));
                    if (extension != null)
                    {
                        // A missing "active" key, or a value bool.Parse rejects, lands in the
                        // catch and yields Unknown.
                        return bool.Parse(extension["active"]) ? ExtensionActiveState.Active : ExtensionActiveState.NotActive;
                    }
                }
                catch (Exception)
                {
                    if (report)
                    {
                        logger.Value.Warn("Could not read ABS active flag from Firefox extensions.json file!");
                        report = false;
                    }
                    return ExtensionActiveState.Unknown;
                }
            }
            // Reached when the JSON does not deserialize to an object or the id is not among the
            // addons. Both count as not active.
            return ExtensionActiveState.NotActive;
        }

        public ExtensionInstallState ExtensionIsInstalled(List<string> extensionIds)
        {
            // NoChange comes from the watermark alone, before any read, so unchanged content is
            // not parsed again.
            if (!HasExtensionJsonFileChanged())
            {
                return ExtensionInstallState.NoChange;
            }
            var extensionsJson = ReadExtensionsJsonFromFile();
            if (extensionsJson == null)
            {
                return ExtensionInstallState.Unknown;
            }
            // Per-id results fold like this: any Installed wins, otherwise any Unknown gives
            // Unknown, otherwise the result is NotInstalled. For example, NotInstalled and Unknown
            // give Unknown, and an empty id list gives NotInstalled.
            var states = extensionIds.Select(extensionId => ExtensionIsInstalled(extensionId, extensionsJson)).ToList();
            if (states.Contains(ExtensionInstallState.Installed))
            {
                return ExtensionInstallState.Installed;
            }
            return states.Contains(ExtensionInstallState.Unknown) ? ExtensionInstallState.Unknown : ExtensionInstallState.NotInstalled;
        }

        private ExtensionInstallState ExtensionIsInstalled(string extensionId, string extensionsJson)
        {
            var defaultAufsProfilePath = GetDefaultProfilePath();
            if (defaultAufsProfilePath == null)
            {
                return ExtensionInstallState.Unknown;
            }
            // Either a packed .xpi file or an unpacked folder named after the id, under the
            // profile's extensions folder, counts as present.
            var extensionExists = systemIoWrapper.FileExists(Path.Combine(Path.Combine(defaultAufsProfilePath, "extensions"), extensionId + ".xpi"))
                                       || systemIoWrapper.DirectoryExists(Path.Combine(Path.Combine(defaultAufsProfilePath, "extensions"), extensionId));
            var isActive = IsExtensionActive(extensionId, extensionsJson);
            // An unreadable active flag outranks the file check, so a missing extension with a bad
            // flag is Unknown, not NotInstalled.
            if (isActive == ExtensionActiveState.Unknown)
            {
                return ExtensionInstallState.Unknown;
            }
            if (extensionExists && IsAbsCompatible() && isActive == ExtensionActiveState.Active)
            {
                return ExtensionInstallState.Installed;
            }
            return ExtensionInstallState.NotInstalled;
        }

        private bool HasExtensionJsonFileChanged()
        {
            var pathToExtentionsJson = GetPathToExtentionsJson();
            if (pathToExtentionsJson == null)
            {
                // Without a profile there is no file to timestamp, so every call reports a change
                // and goes on to the read.
                return true;
            }
            var timeStamp = GetFileTimeStamp(pathToExtentionsJson);
            // The watermark only moves forward, and it is advanced before the file is read. A
            // failed read after an update is therefore not retried until the file is written
            // again.
            if (timeStamp > extensionsJsonTimeStamp)
            {
                extensionsJsonTimeStamp = timeStamp;
                return true;
            }
            return false;
        }

        private DateTime GetFileTimeStamp(string filePath)
        {
            return systemIoWrapper.GetLastWriteTime(filePath);
        }

        private string ReadExtensionsJsonFromFile()
        {
            try
            {
                var pathToExtentionsJson = GetPathToExtentionsJson();

                if (!systemIoWrapper.FileExists(pathToExtentionsJson))
                {
                    return null;
                }

                var content = systemIoWrapper.ReadAllText(pathToExtentionsJson);
                // A successful read re-enables warnings for the next failure anywhere in the
                // class.
                report = true;
                return content;
            }
            catch (FileNotFoundException fnfe)
            {
                if (report)
                {
                    logger.Value.Warn("Could not read Firefox extensions status file. Probably Firefox was not started yet. {0}", fnfe.Message);
                    report = false;
                }
                return null;
            }
            catch (Exception e)
            {
                if (report)
                {
                    logger.Value.Warn("Could not read Firefox extensions status file: {0}", e.Message);
                    report = false;
                }
                return null;
            }
        }

        private string GetPathToExtentionsJson()
        {
            var defaultAufsProfilePath = GetDefaultProfilePath();
            if (defaultAufsProfilePath == null)
            {
                return null;
            }
            return Path.Combine(defaultAufsProfilePath, "extensions.json");
        }

        public string GetBrowserName()
        {
            if (string.IsNullOrEmpty(browserName))
            {
                browserName = BrowserInfo.Instance.GetNameOf(Browser.Firefox);
            }
            return browserName;
        }

        public string GetDefaultProfilePath()
        {
            var pathToProfilesConfigurationFile = GetProfilesConfigFilePath();
            if (!systemIoWrapper.FileExists(pathToProfilesConfigurationFile))
            {
                return GetProfileFolderWhichEndsWithDefault();
            }
            try
            {
                var profileInfo = FirefoxProfileInfo.GetDefaultProfileInfo(pathToProfilesConfigurationFile);
                // Relative profile paths from profiles.ini are resolved against the Firefox folder
                // under the application data directory.
                return profileInfo.IsRelative ? Path.Combine(GetFirefoxPath(), profileInfo.Path) : profileInfo.Path;
            }
            catch (Exception e)
            {
                if (report)
                {
                    logger.Value.Warn("Unable to get default profile from profiles.ini file (Error: {0})", e.Message);
                    report = false;
                }
                // A parse failure falls back to the same "*.default" folder search used when
                // profiles.ini is absent.
                return GetProfileFolderWhichEndsWithDefault();
            }
        }

        private string GetProfileFolderWhichEndsWithDefault()
        {
            var pathToProfilesDir = GetProfilesRootPath();
            if (!systemIoWrapper.DirectoryExists(pathToProfilesDir))
            {
                return null;
            }
            var defaultProfiles = systemIoWrapper.GetDirectories(pathToProfilesDir, "*.default");
            // Takes the first match in the order the wrapper returns, or null when there is none.
            return defaultProfiles.Any() ? defaultProfiles.First() : null;
        }

        private string GetApplicationDataPath()
        {
            // Cached after the first non-null result. A null result is looked up again on the next
            // call.
            return appDataPath ?? (appDataPath = systemIoWrapper.GetSpecialFolderPath(Environment.SpecialFolder.ApplicationData, userSid, true));
        }
    }
}
