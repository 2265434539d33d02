/*
 * Reads Firefox's extension list for a base monitor that watches the single file path from
 * IFirefoxInfo passed to Start. The file is parsed as JSON, and each entry of its addons array
 * that has an id becomes one BrowserExtensionInfo keyed by that id.
 */
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;
using System;
using System.Linq;

using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;
namespace Dalrotia.OE.BrowserExtension
{
    public class FirefoxBrowserExtensionMonitor : BrowserExtensionMonitorBase
    {
        private readonly IFirefoxInfo firefoxInfo;

        public FirefoxBrowserExtensionMonitor(IFirefoxInfo firefoxInfo, IFileWatcher fileWatcher, ISystemIOWrapper systemIoWrapper)
            : base(fileWatcher, systemIoWrapper)
        {
            this.firefoxInfo = firefoxInfo;
        }

        public override Browser Browser
        {
            get { return Browser.MozillaFirefox; }
        }

        public override bool Start()
        {
            return Start(firefoxInfo.GetExtensionsPreferencesFilePath(), null);
        }

        /// <summary>
        /// Unlike the Chrome monitor, there is no alternative file: filePath is never changed, and
        /// any read or parse error is logged and yields null.
        /// </summary>
        protected override System.Collections.Generic.List<BrowserExtensionInfo> ReadAllExtensions(ref string filePath)
        {
            try
            {
                var extensions = JsonSerializer.DeserializeFromString<JsonObject>(SystemIoWrapper.ReadAllText(filePath))?.ArrayObjects("addons");
                // Entries without an id are skipped; the whole entry object is passed along as the
                // extension's data.
                return extensions?.Where(element => element["id"] != null)
                    .Select(element => new BrowserExtensionInfo(element["id"], element)).ToList();
            }
            catch (Exception exception)
            {
                Logger.Value.Debug("Unable to read browser extension from file: {0}. Exception message: {1}", filePath, exception.Message);
            }

            return null;
        }
    }
}
