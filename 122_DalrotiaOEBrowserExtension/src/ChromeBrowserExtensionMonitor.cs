/*
 * Reads the extensions that Chrome lists in its preferences JSON, for a base monitor that watches
 * the file pattern passed to Start. When one preferences file yields nothing, ReadAllExtensions
 * tries the matching alternative file from IChromeInfo. If that file succeeds, it rewrites the
 * caller's path through the ref parameter. Errors from either read are collected rather than
 * thrown, and they are logged only when both reads give no extensions.
 */
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Linq;

using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;
namespace Dalrotia.OE.BrowserExtension
{
    public class ChromeBrowserExtensionMonitor : BrowserExtensionMonitorBase
    {
        private readonly IChromeInfo chromeInfo;

        public ChromeBrowserExtensionMonitor(IChromeInfo chromeInfo, IFileWatcher fileWatcher, ISystemIOWrapper systemIoWrapper)
            : base(fileWatcher, systemIoWrapper)
        {
            this.chromeInfo = chromeInfo;
        }

        public override Browser Browser
        {
            get { return Browser.GoogleChrome; }
        }

        public override bool Start()
        {
            // The pattern ends in *Preferences, so both the plain and the secure preferences file
            // names match it.
            return Start(chromeInfo.GetGoogleChromePrefrencesWildCardPath(), null);
        }

        /// <summary>
        /// Returns null, not an empty list, when neither file yields any extension.
        /// </summary>
        protected override List<BrowserExtensionInfo> ReadAllExtensions(ref string filePath)
        {
            KeyValuePair<string, Exception>? notAlternativeFilePathException;
            KeyValuePair<string, Exception>? alternativeFilePathException = null;
            var browserExtensionInfos = ReadAllExtensionInfos(filePath, out notAlternativeFilePathException);
            // A null result (failed read or missing section) and an empty one both count as
            // nothing found, which triggers the alternative file.
            if (browserExtensionInfos == null || browserExtensionInfos.Count == 0)
            {
                // For a path named Preferences this gives the secure preferences path, and for the
                // secure name it gives Preferences; any other name gives an empty string.
                string alternativeFilePath = chromeInfo.GetAlternativeChromePreferencesPath(filePath);
                browserExtensionInfos = ReadAllExtensionInfos(alternativeFilePath, out alternativeFilePathException);
                if (browserExtensionInfos != null && browserExtensionInfos.Count > 0)
                {
                    // The ref path is switched only on success, so the caller learns which file
                    // actually held the extensions.
                    filePath = alternativeFilePath;
                }
                else
                {
                    // An empty list is collapsed to null, so LogIssueIfExists logs the errors and
                    // the caller gets a single "nothing found" value.
                    browserExtensionInfos = null;
                }
            }

            LogIssueIfExists(browserExtensionInfos, notAlternativeFilePathException, alternativeFilePathException);
            return browserExtensionInfos;
        }

        /// <summary>
        /// Logs only when no extensions were found at all; an error from the first read goes
        /// unlogged if the alternative file succeeded.
        /// </summary>
        private void LogIssueIfExists(List<BrowserExtensionInfo> extensionInfos, KeyValuePair<string, Exception>? errorFilePath, KeyValuePair<string, Exception>? errorAlternativeFilePath)
        {
            if (extensionInfos == null)
            {
                if (errorFilePath.HasValue)
                {
                    Logger.Value.Debug("Unable to read browser extension from file: {0}. Exception message: {1}", errorFilePath.Value.Key, errorFilePath.Value.Value.Message);
                }

                if (errorAlternativeFilePath.HasValue)
                {
                    Logger.Value.Debug("Unable to read browser extension from file: {0}. Exception message: {1}", errorAlternativeFilePath.Value.Key, errorAlternativeFilePath.Value.Value.Message);
                }
            }
        }

        private List<BrowserExtensionInfo> ReadAllExtensionInfos(string filePath, out KeyValuePair<string, Exception>? error)
        {
            try
            {
                error = null;
                // Walks extensions.settings in the JSON; the null-conditional steps yield null,
                // rather than throwing, when the root or either object is missing.
                var extensions = JsonSerializer.DeserializeFromString<JsonObject>(SystemIoWrapper.ReadAllText(filePath))?.Object("extensions")?.Object("settings");
                // Each settings entry's key becomes the extension id and its value is flattened to
                // a string dictionary; entries with a null key are skipped.
                return extensions?.Where(element => element.Key != null).Select(element => new BrowserExtensionInfo(element.Key, element.Value.ToStringDictionary())).ToList();
            }
            catch (Exception exception)
            {
                // The exception is returned together with its path instead of being logged here,
                // so the caller can decide after trying the alternative file.
                error = new KeyValuePair<string, Exception>(filePath, exception);
            }

            return null;
        }
    }
}
