/*
 * Reads the launcher token from an XML settings file under the common application data folder
 * while a CurrentUser is constructed. The token comes from the first user entry that has a token
 * element; it is held in memory and returned by GetLauncherToken. Any error while loading the file
 * is logged as a warning and leaves the token null.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;

namespace Dalrotia.GameBooster.Core.CommonUtils.Launcher
{
    public sealed class CurrentUser : IDisposable
    {
        private readonly string launcherSettingsFile;
        private readonly string deviceId;

        public CurrentUser(string deviceId)
        {
            this.deviceId = deviceId;
            // Fixed path below CommonApplicationData, so every Windows user on the machine reads
            // the same file.
            this.launcherSettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia\\Launcher\\settings.avdata");
            if (File.Exists(this.launcherSettingsFile))
            {
                ReadTokenFromLauncherSettingsFile();
                Log.Info(LogModule.Any, "Token file found");
            }
            else
            {
                Log.Info(LogModule.Any, "Token file NOT found");
            }
            // A missing file, an unreadable file and a file without a token all end here with only
            // a log line; the constructor does not throw for them.
            if (!TokenAvailable())
            {
                Log.Info(LogModule.Any, "TokenAvailable not available - unregistered????");
                return;
            }
            Log.Info(LogModule.Any, "TokenAvailable available - registered");
        }

        private string LauncherToken
        {
            get;
            set;
        }

        public string GetLauncherToken()
        {
            return LauncherToken;
        }

        public License License
        {
            get;
            private set;
        }

        public void RefreshLicense()
        {
        }

        private bool TokenAvailable()
        {
            return !string.IsNullOrEmpty(LauncherToken);
        }

        private void ReadTokenFromLauncherSettingsFile()
        {
            XmlDocument xmlDocument = new XmlDocument();
            // A null resolver stops Load from fetching external DTDs or entities that the file
            // might reference.
            xmlDocument.XmlResolver = null;
            try
            {
                // FileShare.ReadWrite lets the file open even while another process holds it open
                // for writing.
                using (FileStream fileStream = new FileStream(this.launcherSettingsFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    xmlDocument.Load(fileStream);
                }
            }
            catch (Exception exception)
            {
                Log.Warning(LogModule.Any, exception.Message);
                return;
            }
            // The root element must be named Settings. Nodes come in document order, and the first
            // User with a token element wins, even if its text is empty.
            XmlNodeList xmlNodeLists = xmlDocument.SelectNodes("Settings/Users/User");
            if (xmlNodeLists == null)
            {
                return;
            }
            foreach (XmlNode xmlNodes in xmlNodeLists)
            {
                XmlNode xmlNodes1 = xmlNodes.SelectSingleNode("token");
                if (xmlNodes1 == null)
                {
                    continue;
                }
                LauncherToken = xmlNodes1.InnerText;
                return;
            }
            return;
        }

        public void Dispose()
        {
        }
    }
}
