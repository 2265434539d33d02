/*
 * Watches registry changes through an IPBBConnector and passes each one, converted to
 * RegistryChangeEventArgs, to the handler given to the constructor. Turning Enabled on first runs
 * CheckPreconditions, then creates the connector over a fixed set of key patterns and subscribes
 * to its events; turning it off unsubscribes and disposes it. Enabled reads true exactly while a
 * connector exists, unless a registry switch makes the watcher only pretend to be enabled. Create
 * events for a fixed list of common parent keys are dropped before forwarding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public class RegistryChangesWatcher : ISystemChangesWatcher
    {
        /// <summary>
        /// Compared with Equals ignoring case, so only events on these exact keys are dropped, not
        /// events on their subkeys; only Create events are filtered, and the entries keep the raw
        /// \REGISTRY form because the check runs before path conversion.
        /// </summary>
        static protected List<string> _staticBlackList = new List<string>() {
            "\\REGISTRY\\MACHINE\\software",
            "\\REGISTRY\\MACHINE\\software\\microsoft",
            "\\REGISTRY\\MACHINE\\software\\microsoft\\windows",
            "\\REGISTRY\\MACHINE\\software\\microsoft\\windows\\currentversion",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\Policies\\Microsoft",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\Microsoft\\SystemCertificates\\trust",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\Microsoft\\SystemCertificates\\Disallowed",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\Microsoft\\EnterpriseCertificates\\trust",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\Microsoft\\EnterpriseCertificates\\Disallowed",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\Policies\\Microsoft\\SystemCertificates",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\Policies\\Microsoft\\SystemCertificates\\trust",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\Policies\\Microsoft\\SystemCertificates\\Disallowed",
            "\\REGISTRY\\MACHINE\\software\\Wow6432Node",
            "\\REGISTRY\\MACHINE\\software\\Wow6432Node\\microsoft",
            "\\REGISTRY\\MACHINE\\software\\Wow6432Node\\microsoft\\windows",
            "\\REGISTRY\\MACHINE\\software\\Wow6432Node\\microsoft\\windows\\currentversion",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\Wow6432Node\\Policies",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\Wow6432Node\\Microsoft\\EnterpriseCertificates",
            "\\REGISTRY\\MACHINE\\Software\\Wow6432Node\\Microsoft\\SystemCertificates\\trust",
            "\\REGISTRY\\MACHINE\\Software\\Wow6432Node\\Microsoft\\SystemCertificates\\Disallowed",
            "\\REGISTRY\\MACHINE\\Software\\Wow6432Node\\Microsoft\\EnterpriseCertificates\\Disallowed",
            "\\REGISTRY\\MACHINE\\Software\\Wow6432Node\\Policies\\Microsoft\\SystemCertificates\\trust",
            "\\REGISTRY\\MACHINE\\Software\\Wow6432Node\\Policies\\Microsoft\\SystemCertificates\\Disallowed",
            "\\REGISTRY\\MACHINE\\Software\\Wow6432Node\\Microsoft\\EnterpriseCertificates\\trust",
            "\\REGISTRY\\MACHINE\\software\\classes",
            "\\REGISTRY\\MACHINE\\System\\CurrentControlSet\\Control\\DeviceClasses",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\Wow6432Node\\Microsoft\\SystemCertificates",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\Wow6432Node\\Microsoft\\SystemCertificates",
            "\\REGISTRY\\MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\System",
            "\\REGISTRY\\MACHINE\\System\\CurrentControlSet\\Services\\Tcpip\\Parameters",
            "\\REGISTRY\\MACHINE\\SOFTWARE\\RegisteredApplications",
        };
        public delegate void RegistryChangeEventHandler(object sender, RegistryChangeEventArgs e);

        /// <summary>
        /// Null while watching is off or failed to start; whether it is set is what the Enabled
        /// getter reports.
        /// </summary>
        protected IPBBConnector Connector;

        public WatcherType Type { get; set; }

        private string _path;
        /// <summary>
        /// Set only by CheckPreconditions; once true, Enabled always reads true and its setter does
        /// nothing.
        /// </summary>
        private bool _pretendEnabledRegistryWatcher;

        protected event RegistryChangeEventHandler RegistryChange;

        /// <summary>
        /// Checks in order and stops at the first failure: the pretend switch, an attached
        /// debugger, the minimum OS version, then whether the connector can connect. Each failure
        /// is logged and returns false. The switch counts only as an integer equal to 1; a missing
        /// value gives the default 0 and a non-integer gives null, both false.
        /// </summary>
        protected bool CheckPreconditions()
        {
            _pretendEnabledRegistryWatcher =
                (Registry.GetValue(GlobalDefinitions.SpeedupRegKey + @"\Scanner", "PretendEnabledRegistryWatcher", 0) as int?) == 1;
            if (_pretendEnabledRegistryWatcher)
            {
                Log.Warning(LogModule.RegCleaner, "Pretend Enabled Registry Watcher");
                return false;
            }
            if (Debugger.IsAttached)
            {
                Log.Warning(LogModule.RegCleaner, "Registry watching disabled, debugger present");
                return false;
            }

            int minOsMajorVersion = 6;
            int minOsMinorVersion = 0;
            GetSupportedDriverVersions(ref minOsMajorVersion, ref minOsMinorVersion);

            // Example: with a minimum of 6.2 read from the registry, an OS reporting 6.1 fails
            // while 6.2 or 10.0 passes; a higher major version passes regardless of the minor one.
            if ((Environment.OSVersion.Version.Major < minOsMajorVersion) ||
                (Environment.OSVersion.Version.Major == minOsMajorVersion &&
                 Environment.OSVersion.Version.Minor < minOsMinorVersion))
            {
                Log.Warning(LogModule.RegCleaner,
                            "Registry watching disabled, higher OS version required: " + minOsMajorVersion + "." +
                            minOsMinorVersion + " actual: " + Environment.OSVersion.Version);
                return false;
            }

            if (!IPBBConnector.CanConnect())
            {
                Log.Warning(LogModule.RegCleaner, "Registry watching disabled, driver missing or too old");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overrides the 6.0 defaults from two registry values. The minor value is read only when
        /// the major one exists, and a value that is not an integer throws on the cast, is logged,
        /// and leaves any part not yet assigned at its default.
        /// </summary>
        private void GetSupportedDriverVersions(ref int minOSMajorVersion, ref int minOSMinorVersion)
        {
            try
            {
                var baseRegPath = GlobalDefinitions.SpeedupRegKey + @"\Scanner";
                var valueObj = Registry.GetValue(baseRegPath, "MinOSMajorVersionIPBB", null);
                if (valueObj == null)
                {
                    return;
                }

                minOSMajorVersion = (int)valueObj;

                valueObj = Registry.GetValue(baseRegPath, "MinOSMinorVersionIPBB", null);
                if (valueObj == null)
                {
                    return;
                }

                minOSMinorVersion = (int)valueObj;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.RegCleaner, "Can't read supported OS versions for IPBB driver from the registry, error = " + ex.Message);
            }
        }

        public bool Enabled
        {
            get
            {
                if (_pretendEnabledRegistryWatcher)
                    return true;

                return Connector != null;
            }

            set
            {
                if (_pretendEnabledRegistryWatcher)
                    return;

                // Setting the current state again does nothing, so a second connector is never
                // created over a live one.
                if (value == Enabled)
                    return;

                if (value)
                {
                    try
                    {
                        if (!CheckPreconditions())
                        {
                            return;
                        }

                        // Each pair is a key pattern with the value pattern "*", covering
                        // SOFTWARE, CurrentControlSet, USER and eight CLASSES_ROOT subtrees; they
                        // are logged and then passed to the connector.
                        var abc = new List<KeyValuePair<string, string>>();

                        abc.Add(new KeyValuePair<string, string>(@"\REGISTRY\MACHINE\SOFTWARE\*", "*"));
                        abc.Add(new KeyValuePair<string, string>(@"\REGISTRY\MACHINE\SYSTEM\CURRENTCONTROLSET\*", "*"));
                        abc.Add(new KeyValuePair<string, string>(@"\REGISTRY\USER\*", "*"));
                        abc.Add(new KeyValuePair<string, string>(@"\REGISTRY\CLASSES_ROOT\APPLICATIONS\*", "*"));
                        abc.Add(new KeyValuePair<string, string>(@"\REGISTRY\CLASSES_ROOT\CLSID\*", "*"));
                        abc.Add(new KeyValuePair<string, string>(@"\REGISTRY\CLASSES_ROOT\MIME\DATABASE\*", "*"));
                        abc.Add(new KeyValuePair<string, string>(@"\REGISTRY\CLASSES_ROOT\SHELL\*", "*"));
                        abc.Add(new KeyValuePair<string, string>(@"\REGISTRY\CLASSES_ROOT\INSTALLER\*", "*"));
                        abc.Add(new KeyValuePair<string, string>(@"\REGISTRY\CLASSES_ROOT\INTERFACE\*", "*"));
                        abc.Add(new KeyValuePair<string, string>(@"\REGISTRY\CLASSES_ROOT\SOFTWARE\*", "*"));
                        abc.Add(new KeyValuePair<string, string>(@"\REGISTRY\CLASSES_ROOT\TYPELIB\*", "*"));

                        Log.Verbose(LogModule.RegCleaner,
                                     "Registry watching selected locations: " + Environment.NewLine +
                                     string.Join(Environment.NewLine, abc.ToArray()));

                        Connector = new IPBBConnector(abc);
                        Connector.OnNewRegistryEvent += _connector_OnNewRegistryEvent;
                        Log.Verbose(LogModule.RegCleaner, "Registry watching enabled");
                    }
                    catch (Exception ex)
                    {
                        // If creating or subscribing to the connector throws, Connector is reset
                        // to null so Enabled reads false.
                        Log.Error(LogModule.RegCleaner, "Unable to initialize IPBB connector: " + ex.Message);
                        Connector = null;
                    }
                }
                else
                {
                    if (Connector != null)
                    {
                        // The handler is detached before the connector is disposed and dropped,
                        // which leaves Enabled false.
                        Connector.OnNewRegistryEvent -= _connector_OnNewRegistryEvent;
                        Connector.Dispose();
                        Connector = null;
                        Log.Verbose(LogModule.RegCleaner, "Registry watching disabled");
                    }
                }
            }
        }

        /// <summary>
        /// Drops Create events whose key is on the blacklist, converts the rest (rewriting key
        /// paths and mapping the action), logs them and raises RegistryChange with this watcher as
        /// sender.
        /// </summary>
        private void _connector_OnNewRegistryEvent(TKeyInfo info)
        {
            if (info.action == RegAction.Create && _staticBlackList.Any(e => e.Equals(info.KeyName, StringComparison.InvariantCultureIgnoreCase)))
            {
                return;
            }

            var eventInfo = new RegistryChangeEventArgs(info);

            Log.Spam(LogModule.RegCleaner, "received " + eventInfo.ToString());
            if (RegistryChange != null)
            {
                RegistryChange(this, eventInfo);
            }
        }

        /// <summary>
        /// Only stored here; nothing in this class reads it to choose what is watched.
        /// </summary>
        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
            }
        }

        /// <summary>
        /// The handler is subscribed before Enabled is set, so it is attached before the connector
        /// starts delivering events.
        /// </summary>
        public RegistryChangesWatcher(RegistryChangeEventHandler OnChanged, bool enabled)
        {
            Type = WatcherType.Registry;
            RegistryChange += OnChanged;
            Enabled = enabled;
        }

        /// <summary>
        /// Logs an already built event and forwards it with the caller's sender, skipping the
        /// blacklist check.
        /// </summary>
        protected void OnRegistryChange(object sender, RegistryChangeEventArgs e)
        {
            Log.Spam(LogModule.RegCleaner, e.ToString());
            if (RegistryChange != null)
            {
                RegistryChange(sender, e);
            }
        }
    }
}
