/*
 * Manages one connection to the ACP message broker through a ResourceHandler, and the resource
 * extension methods reach it through CheckConnection and ResourceHandler(). Connect can wait
 * first, then reads the launcher's language from its settings file. It requires the service host
 * process to be running before it connects the handler. Initialized reports that an attempt has
 * finished and Connected reports whether it succeeded. Connect and Disconnect share one
 * cancellation source, so Disconnect can interrupt a pending delay. Dispose releases the handler
 * and the cancellation source and clears both fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.IO;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Optimizer.Common.Tools;
using ServiceStack.Text;
using System.Xml;

namespace Dalrotia.Optimizer.Core.Common.Library.Acp
{
    public class AcpClient
        : IAcpClient, IDisposable
    {
        #region Attributes

        /// <summary>
        /// Created once and never recreated. After Disconnect has cancelled it, a later Connect
        /// returns false straight away, either from the delay wait or from the cancellation checks.
        /// </summary>
        private CancellationTokenSource _connectCancellationToken = new CancellationTokenSource();
        /// <summary>
        /// Only CheckConnection takes this lock; Connect and Disconnect write _connected without
        /// it.
        /// </summary>
        private readonly object _checkConnectionLock = new object();

        private ResourceHandler _resourceHandler;
        private CultureInfo _launcherCulture;
        /// <summary>
        /// Set true only at the end of a successful Connect, and cleared at the start of Connect
        /// and by Disconnect.
        /// </summary>
        private bool _connected;
        /// <summary>
        /// Becomes true after the first Connect attempt returns or throws, whatever the outcome.
        /// </summary>
        private bool _initDone;

        /// <summary>
        /// Maps a launcher two-letter language code to a full culture name, for example "pt" to
        /// pt-BR. Codes not listed here are passed unchanged to the CultureInfo constructor.
        /// </summary>
        private readonly Dictionary<string, string> _langDict = new Dictionary<string, string>
        {
            {"de", "de-DE"},
            {"en", "en-US"},
            {"es", "es-ES"},
            {"fr", "fr-FR"},
            {"it", "it-IT"},
            {"nl", "nl-NL"},
            {"pt", "pt-BR"},
            {"ru", "ru-RU"},
            {"zh", "zh-CN"},
            {"ja", "ja-JP"},
            {"tr", "tr-TR"},
        };

        #endregion

        #region Private Methods

        private bool IsLauncherAvailable()
        {
            // Process names carry no extension, so ".exe" is stripped before the lookup; any
            // running process with that name counts as the launcher being available.
            string nameWithoutExtension = Path.GetFileNameWithoutExtension("Dalrotia.ServiceHost.exe");
            if (nameWithoutExtension != null)
                return Process.GetProcessesByName(nameWithoutExtension).Length > 0;
            return false;
        }

        private CultureInfo GetLauncherCulture()
        {
            string programFilesPath;
            // True for a 64-bit process, or for a 32-bit process on 64-bit Windows, where WOW64
            // sets PROCESSOR_ARCHITEW6432. In both cases the launcher is looked for under the x86
            // program files folder.
            if (IntPtr.Size == 8 || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
            {
                programFilesPath = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            else
            {
                programFilesPath = Environment.GetEnvironmentVariable("ProgramFiles");
            }

            if (programFilesPath == null)
            {
                return CultureInfo.CurrentUICulture;
            }

            var xmlDocument = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the settings file are not
            // fetched.
            xmlDocument.XmlResolver = null;
            try
            {
                xmlDocument.Load(programFilesPath + "\\Dalrotia\\Launcher\\OESettings.config");
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Launcher, "Could not read config file of launcher: " + ex.Message);
                return CultureInfo.CurrentUICulture;
            }

            XmlNode appSettingsNode = xmlDocument.SelectSingleNode("//appSettings");
            string languageName = "en";
            if (appSettingsNode != null)
            {
                foreach (XmlNode settingNode in appSettingsNode.ChildNodes)
                {
                    // Matches a setting whose first attribute value is "LanguageName" and takes
                    // the second attribute, so a setting with key "LanguageName" and value "fr"
                    // yields "fr". If no setting matches, "en" is kept.
                    if (settingNode.Attributes != null && settingNode.Attributes.Count > 0 && settingNode.Attributes[0].Value == "LanguageName")
                    {
                        languageName = settingNode.Attributes[1].Value;
                        break;
                    }
                }
            }

            foreach (KeyValuePair<string, string> languageEntry in _langDict)
            {
                if (languageEntry.Key == languageName)
                {
                    return new CultureInfo(languageEntry.Value);
                }
            }

            // An unmapped code such as "pl" becomes CultureInfo("pl"). A name the runtime does not
            // recognise makes the constructor throw, and Connect does not catch that.
            return new CultureInfo(languageName);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Public method to check ACP connection status.
        /// </summary>
        /// <returns>True, if we are connected to ACP.</returns>
        public bool CheckConnection()
        {
            bool lockTaken = false;
            try
            {
                // Same as a lock statement: lockTaken records whether the monitor was acquired, so
                // the finally block exits it only in that case.
                Monitor.Enter(_checkConnectionLock, ref lockTaken);
                // Connected only if Connect succeeded, the handler exists, the handler reports
                // itself connected and its app status repository is present.
                return _connected && _resourceHandler != null && _resourceHandler.Connected() && _resourceHandler.AppStatusRepository != null;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_checkConnectionLock);
                }
            }
        }

        /// <summary>
        /// Public method to connect to ACP.
        /// </summary>
        /// <param name="messageBrokerName">Message broker.</param>
        /// <param name="delay">Delay in ms to wait before connecting.</param>
        /// <returns>True, if connection to ACP was successful. Otherwise false.</returns>
        public bool Connect(string messageBrokerName, int delay = 0)
        {
            // Cleared first so that every failed or cancelled attempt leaves Connected() false.
            _connected = false;
            try
            {
                Log.Verbose(LogModule.Acp, "Delaying connection to connect about " + delay);
                if (delay > 0)
                {
                    // WaitOne returns true when the cancellation source is signalled before the
                    // delay ends, for example by Disconnect.
                    if (_connectCancellationToken.Token.WaitHandle.WaitOne(delay))
                    {
                        Log.Warning(LogModule.Acp, "Connection cancelled while delaying");
                        return false;
                    }
                }

                Log.Verbose(LogModule.Acp, "Connecting to connect");
                // The culture is read before the launcher check, so LauncherCulture() has a value
                // even when the connection then fails.
                _launcherCulture = GetLauncherCulture();

                _resourceHandler = new ResourceHandler();

                // Cancellation is checked again before each step, because Disconnect may run on
                // another thread while this method is in progress.
                if (_connectCancellationToken.IsCancellationRequested || !IsLauncherAvailable())
                {
                    Log.Warning(LogModule.Acp, "Connect is not available");
                    return false;
                }

                if (_connectCancellationToken.IsCancellationRequested || !_resourceHandler.Connect(messageBrokerName))
                {
                    Log.Warning(LogModule.Acp, "Unable to connect to connect");
                    return false;
                }

                Log.Verbose(LogModule.Acp, "Connected to connect");
                _connected = true;
                return true;
            }
            finally
            {
                // Runs on every exit path, including exceptions, so Initialized() only means that
                // an attempt was made.
                _initDone = true;
            }
        }

        /// <summary>
        /// Public method to disconnect from ACP.
        /// </summary>
        public void Disconnect()
        {
            Log.Verbose(LogModule.Acp, "Disconnecting from connect");
            _connected = false;

            if (_connectCancellationToken != null)
            {
                // Cancel(false) lets the other registered callbacks run even if one of them
                // throws; a Connect waiting in its delay wakes and returns false.
                _connectCancellationToken.Cancel(false);
            }

            if (_resourceHandler != null)
            {
                _resourceHandler.QuickActionRepository.DeleteAll(string.Empty);
                _resourceHandler.Dispose();
            }
        }

        /// <summary>
        /// Status, if connecting to ACP has been attempted.
        /// </summary>
        /// <returns>True, if init has been done.</returns>
        public bool Initialized()
        {
            return _initDone;
        }

        /// <summary>
        /// Status, if we are connected to ACP.
        /// </summary>
        /// <returns>True, if we are connected. Otherwise false.</returns>
        public bool Connected()
        {
            return _connected;
        }

        /// <summary>
        /// Resource handler of ACP
        /// </summary>
        /// <returns></returns>
        public ResourceHandler ResourceHandler()
        {
            return _resourceHandler;
        }

        /// <summary>
        /// Culture of the launcher
        /// </summary>
        /// <returns></returns>
        public CultureInfo LauncherCulture()
        {
            return _launcherCulture;
        }

        /// <summary>
        /// Cancellation source for connecting.
        /// </summary>
        /// <returns></returns>
        public CancellationTokenSource ConnectCancellationToken()
        {
            return _connectCancellationToken;
        }

        /// <summary>
        /// Dispose ACP.
        /// </summary>
        public void Dispose()
        {
            // Both fields are nulled after disposal, so a second Dispose call does nothing.
            if (_resourceHandler != null)
            {
                _resourceHandler.Dispose();
                _resourceHandler = null;
            }

            if (_connectCancellationToken != null)
            {
                _connectCancellationToken.Dispose();
                _connectCancellationToken = null;
            }
        }

        #endregion
    }
}
