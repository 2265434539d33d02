// Members and types the Service Host (061) and the Communicator (018) use that the first commit's WinCore lacks.
namespace Dalrotia.OE.WinCore
{
    /// <summary>Authorizes the processes the service host controls (and the processes they start) to use core resources.</summary>
    public interface IControlledProcessAuthorizationService : IProcessAuthorizationService
    {
    }
}

namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Collections.Generic;
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>The service-status members the service host reads, over the connector's own (older) Status-typed ones.</summary>
    public partial class SecureBackupConnector
    {
        private readonly Dictionary<EventHandler<StatusChangedEventArgs<StatusData>>, EventHandler<StatusChangedEventArgs<ServiceModel.Status>>> stateHandlers =
            new Dictionary<EventHandler<StatusChangedEventArgs<StatusData>>, EventHandler<StatusChangedEventArgs<ServiceModel.Status>>>();

        event EventHandler<EventArgs> IServiceStatusProvider.DeviceStatusChanged { add { } remove { } }

        event EventHandler<StatusChangedEventArgs<StatusData>> IServiceStatusProvider.DeviceStateChanged
        {
            add
            {
                EventHandler<StatusChangedEventArgs<ServiceModel.Status>> inner = (s, e) => value(s, new StatusChangedEventArgs<StatusData>(new StatusData(e.NewStatus)));
                stateHandlers[value] = inner;
                DeviceStateChanged += inner;
            }
            remove
            {
                if (stateHandlers.TryGetValue(value, out var inner)) DeviceStateChanged -= inner;
                stateHandlers.Remove(value);
            }
        }

        event EventHandler<InstallLocationChangedEventArgs> IServiceStatusProvider.InstallLocationChanged { add { } remove { } }

        StatusData IServiceStatusProvider.DeviceState => new StatusData(DeviceState);

        public IServiceStatus GetServiceStatus() => null;

        public string GetServiceIdentifier() => GetDeviceInfoIdentifier();

        public string GetInstallLocation() => null;

        public bool IsInstalled() => OnlineBackupProductInfo.IsInstalled();
    }
}

namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Globalization;

    public enum UiType
    {
        Small,
        Big
    }

    /// <summary>The settings the service host reads; flags are "true"/"false" under dotted keys, unset means false.</summary>
    public static partial class OeSharedSettings
    {
        public static UiType UiType => Enum.TryParse(Get("UiType"), true, out UiType uiType) ? uiType : UiType.Small;

        private static bool Flag(string key) => bool.TryParse(Get(key), out var flag) && flag;

        public static class Acp
        {
            public static class Launcher
            {
                public static class Caching
                {
                    public static bool Disabled => Flag("Acp.Launcher.Caching.Disabled");
                    public static bool LiteDb => Flag("Acp.Launcher.Caching.LiteDb");
                }
            }
        }

        public static class Ipm
        {
            public static class PeriodicRequest
            {
                public static bool Enabled => Flag("Ipm.PeriodicRequest.Enabled");
                public static bool Bypass48HourAmeCheck => Flag("Ipm.PeriodicRequest.Bypass48HourAmeCheck");
            }

            /// <summary>Whether the tray starts handling in-product messages only after a delay (a TimeSpan string; unset means none).</summary>
            public static class Handling
            {
                public static bool Delayed => Flag("Ipm.Handling.Delayed");
                public static TimeSpan Delay => TimeSpan.TryParse(Get("Ipm.Handling.Delay"), CultureInfo.InvariantCulture, out var delay) ? delay : TimeSpan.Zero;
            }
        }
    }
}

namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Dalrotia.OE.WinCore.Interface;
    using ServiceStack.Text;

    public static partial class Catch
    {
        /// <summary>A thread-pool callback that runs the action and logs instead of throwing.</summary>
        public static WaitCallback All(Action<object> action)
        {
            return state => All(() => action(state));
        }
    }

    /// <summary>Process helpers the service host uses to watch the tray it starts (kernel32 debugging API on Windows).</summary>
    public static partial class ProcessUtils
    {
        private const int ExitProcessDebugEvent = 5;
        private const uint DbgContinue = 0x00010002;

        /// <summary>The id of the process that started this one.</summary>
        public static int GetOwnParentProcessId() => GetParentProcessId(Process.GetCurrentProcess().Id);

        /// <summary>The main window of a started process, waiting up to the timeout for it to show one; zero if none.</summary>
        public static IntPtr GetMainWindow(IProcess process, TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            while (true)
            {
                using (var running = Process.GetProcessById(process.Id))
                {
                    if (running.MainWindowHandle != IntPtr.Zero || stopwatch.Elapsed >= timeout)
                        return running.MainWindowHandle;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>The id of the process that started the given one; 0 when unknown.</summary>
        public static int GetParentProcessId(int processId)
        {
            try
            {
                var stat = File.ReadAllText("/proc/" + processId + "/stat");
                return int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1], CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                using (var counter = new PerformanceCounter("Process", "Creating Process ID", Process.GetProcessById(processId).ProcessName, true))
                    return (int)counter.NextValue();
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DebugSetProcessKillOnExit(bool killOnExit);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DebugActiveProcessStop(int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DebugBreakProcess(IntPtr processHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WaitForDebugEvent(byte[] debugEvent, uint milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ContinueDebugEvent(int processId, int threadId, uint continueStatus);

        /// <summary>Waits for one debug event of the debugged process and lets it continue; false when waiting fails or the process exited.</summary>
        public static bool HandleDebugEvents()
        {
            var debugEvent = new byte[1024];
            if (!WaitForDebugEvent(debugEvent, uint.MaxValue))
                return false;
            var code = BitConverter.ToInt32(debugEvent, 0);
            ContinueDebugEvent(BitConverter.ToInt32(debugEvent, 4), BitConverter.ToInt32(debugEvent, 8), DbgContinue);
            return code != ExitProcessDebugEvent;
        }
    }

    /// <summary>Sets the UI culture named by the "Culture" app setting, if there is one.</summary>
    public static class CultureSetter
    {
        public static void SetDefaultCultureDefinedInAppsettings()
        {
            var name = ConfigurationManager.AppSettings["Culture"];
            if (string.IsNullOrEmpty(name))
                return;
            var culture = CultureInfo.GetCultureInfo(name);
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }

    /// <summary>Points a generated resources class (its static Culture) at the UI culture set from the app settings.</summary>
    public static class ResourcePlaceholderInitializer
    {
        public static void Initialize(Type resourcesType, string baseName, System.Reflection.Assembly assembly)
        {
            resourcesType.GetProperty("Culture", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                ?.SetValue(null, CultureInfo.CurrentUICulture);
        }
    }

    public static class UnhandledExceptionHandler
    {
        public static void OnException(ILogger logger, object exception)
        {
            logger.Fatal("Unhandled exception: " + exception);
        }
    }

    /// <summary>The ids made on this machine (kept in the shared settings by DeviceInformation).</summary>
    public static class GeneratedDeviceInfo
    {
        public static void DeleteMachineId() => OeSharedSettingsAccessor.Instance.Set("GeneratedDeviceId", null);

        public static void DeleteTelemetryId() => OeSharedSettingsAccessor.Instance.Set("GeneratedTelemetryId", null);
    }

    /// <summary>Windows' window activation (user32); a plain stand-in for the host.</summary>
    public static class WindowUtils
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr windowHandle);

        public static void ActivateWindow(IntPtr windowHandle) => SetForegroundWindow(windowHandle);
    }

    public static class ServiceHostExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
            dictionary.TryGetValue(key, out var value) ? value : default(TValue);

        public static T JsonTo<T>(this string json) => JsonSerializer.DeserializeFromString<T>(json);

        public static bool BrowserIsInstalled(this IBrowserInfo browserInfo, Browser browser) => browserInfo.IsBrowserInstalled(browser.ToAcpBrowser());

        public static bool IsBrowserInstalled(this IBrowserInfo browserInfo, Browser browser) => browserInfo.IsBrowserInstalled(browser.ToAcpBrowser());

        public static string GetMajorVersionOf(this IBrowserInfo browserInfo, Browser browser) => browserInfo.GetMajorVersionOf(browser.ToAcpBrowser());
    }
}

namespace Dalrotia.OE.WinCore.Extensions
{
    using ServiceStack.Text;

    public static class ObjectExtensions
    {
        public static JsonObject ToJsonObject(object value) => JsonObject.Parse(JsonSerializer.SerializeToString(value));
    }
}

namespace Dalrotia.OE.WinCore.Utility
{
    using System.Collections.Generic;
    using System.Linq;

    public partial class MixpanelEventTracker
    {
        /// <summary>Sets, sets once and removes properties of this device's Mixpanel profile.</summary>
        public void UpdateProfile(IDictionary<string, object> setProperties, IDictionary<string, object> setOnceProperties, IEnumerable<string> unsetProperties)
        {
            if (string.IsNullOrEmpty(MixpanelTrackingToken) || MixpanelEngage == null)
                return;
            if (setProperties != null && setProperties.Any())
                MixpanelEngage.Set(GetDistinctId(), setProperties);
            if (setOnceProperties != null && setOnceProperties.Any())
                MixpanelEngage.SetOnce(GetDistinctId(), setOnceProperties);
            if (unsetProperties != null && unsetProperties.Any())
                MixpanelEngage.Unset(GetDistinctId(), unsetProperties.ToList());
        }
    }

    public partial class OeMixpanelEventTracker
    {
        public void UpdateProfile(IDictionary<string, object> setProperties, IDictionary<string, object> setOnceProperties, IEnumerable<string> unsetProperties)
        {
            (tracker as MixpanelEventTracker)?.UpdateProfile(setProperties, setOnceProperties, unsetProperties);
        }

        public void TrackEventAsync(string eventName, IDictionary<string, object> additionalEventProperties)
        {
            TrackEventAsync(eventName, additionalEventProperties == null ? null : new Dictionary<string, object>(additionalEventProperties));
        }
    }
}

namespace Dalrotia.OE.WinCore.Utility
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Dalrotia.OE.WinCore.Interface;

    public partial class LockedIniFile
    {
        public string Path { get; }

        /// <summary>Sets a key of a section (adding either when missing) and writes the file back through the held stream.</summary>
        public void AddOrOverWrite(string section, string key, string value)
        {
            var content = ReadFileContent();
            if (!content.TryGetValue(section, out var keys))
                content[section] = keys = new Dictionary<string, string>();
            keys[key] = value;
            var text = new StringBuilder();
            foreach (var s in content)
            {
                text.AppendLine("[" + s.Key + "]");
                foreach (var k in s.Value)
                    text.AppendLine(k.Key + "=" + k.Value);
            }
            var bytes = Encoding.UTF8.GetBytes(text.ToString());
            stream.SetLength(0);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        public void Release() => Dispose();
    }

    /// <summary>Reports processes of a given name as they start (polls the process list once a second).</summary>
    public class ProcessWatcher : IProcessWatcher
    {
        private Timer timer;
        private HashSet<int> known = new HashSet<int>();

        public event EventHandler<ProcessStartedEventArgs> ProcessStarted;

        public void Start(string processName) => Start(processName, 0);

        public void Start(string processName, uint parentProcessId)
        {
            var name = System.IO.Path.GetFileNameWithoutExtension(processName);
            known = new HashSet<int>(System.Diagnostics.Process.GetProcessesByName(name).Select(p => p.Id));
            timer = new Timer(_ =>
            {
                foreach (var process in System.Diagnostics.Process.GetProcessesByName(name).Where(p => known.Add(p.Id)))
                {
                    if (parentProcessId == 0 || ProcessUtils.GetParentProcessId(process.Id) == parentProcessId)
                        ProcessStarted?.Invoke(this, new ProcessStartedEventArgs(new ProcessWrapper(process)));
                }
            }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        public void Dispose() => Stop();
    }
}

namespace Dalrotia.OE.WinCore
{
    using System;

    public static class EventHandlerServiceHostExtensions
    {
        public static void SafeInvoke(this EventHandler eventHandler, object sender) => eventHandler.SafeInvoke(sender, EventArgs.Empty);

        public static void SafeInvoke(this EventHandler<EventArgs> eventHandler, object sender) => eventHandler.SafeInvoke(sender, EventArgs.Empty);
    }
}

namespace Dalrotia.OE.WinCore
{
    using System.IO;

    public partial class SystemIOWrapper
    {
        public StreamWriter GetStreamWriter(string path) => new StreamWriter(path);
    }
}

namespace Dalrotia.OE.WinCore.Utility
{
    using System;
    using System.IO;

    /// <summary>Keeps a file open with read sharing only, so it can't be replaced or changed while held.</summary>
    public sealed class FileLockHandle : IDisposable
    {
        private readonly FileStream stream;

        private FileLockHandle(FileStream stream)
        {
            this.stream = stream;
        }

        public static FileLockHandle SetReadAccess(string path)
        {
            return new FileLockHandle(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        public void Release()
        {
            stream.Dispose();
        }

        public void Dispose()
        {
            Release();
        }
    }
}

namespace Dalrotia.OE.WinCore
{
    using System.ComponentModel.Composition;
    using System.ServiceProcess;
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>The session queries the service host's SessionManager makes, over SessionUtils.</summary>
    [Export(typeof(ISessionHelper))]
    public class SessionHelper : ISessionHelper
    {
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public int GetActiveSessionId() => SessionUtils.GetActiveSessionId();

        public string GetUserSidBySessionId(int sessionId) => SessionUtils.GetUserSidBySessionId(sessionId);

        public void LogUserNameAndSessionId(int sessionId, SessionChangeReason reason) =>
            logger.Value.Info("Session " + sessionId + " (" + GetUserSidBySessionId(sessionId) + "): " + reason);

        public OsType GetOsType() => WindowsInfo.OsType;
    }
}

namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using Dalrotia.OE.WinCore.Interface;
    using ServiceStack.Text;

    /// <summary>
    /// The products of the stored manifest ({"data": "&lt;json&gt;", "signature": ...}; data holds the "apps" list), taken only when
    /// the manifest's signature verifies.
    /// </summary>
    [Export(typeof(IManifestReader))]
    public class ManifestReader : IManifestReader
    {
        private readonly IManifestStorage manifestStorage;
        private readonly IManifestSignatureValidator signatureValidator;

        // Each prerequisite's value is read as its type's data (PrerequisiteDeserializer); one it can't read is an Unknown entry, which the checker skips.
        static ManifestReader() => JsConfig<PrerequisiteData>.RawDeserializeFn = json => PrerequisiteDeserializer.DeserializePrerequisite(json) ?? new PrerequisiteData();

        [ImportingConstructor]
        public ManifestReader(IManifestStorage manifestStorage, IManifestSignatureValidator signatureValidator)
        {
            this.manifestStorage = manifestStorage;
            this.signatureValidator = signatureValidator;
        }

        public event EventHandler<ManifestUpdatedEventArgs> ManifestUpdated;

        public event EventHandler ManifestValidationError;

        public ServiceModelDictionary GetServiceModelDictionary()
        {
            var dictionary = new ServiceModelDictionary();
            var manifest = manifestStorage.LoadManifestData();
            if (manifest == null || !manifest.ContainsKey("data"))
                return dictionary;
            if (!signatureValidator.IsSignatureValid(manifest))
            {
                ManifestValidationError?.Invoke(this, EventArgs.Empty);
                return dictionary;
            }
            // ManifestStorage keeps the backend's manifest with "data" as a JSON text; its value (not the escaped Child text) is what is signed and read.
            var apps = JsonSerializer.DeserializeFromString<JsonObject>(manifest["data"])?.Child("apps");
            foreach (var model in JsonSerializer.DeserializeFromString<List<ServiceModel>>(apps) ?? new List<ServiceModel>())
                if (!string.IsNullOrEmpty(model.ServiceIdentifier) && !dictionary.ContainsKey(model.ServiceIdentifier))
                    dictionary.Add(model.ServiceIdentifier, model);
            return dictionary;
        }
    }
}

namespace Dalrotia.OE.WinCore
{
    using System.ComponentModel.Composition;

    /// <summary>Puts the program-wide singletons into the MEF container, for the parts that import them.</summary>
    public class SingletonExports
    {
        [Export(typeof(IOeProductInfo))]
        public IOeProductInfo OeProductInfo => WinCore.OeProductInfo.Instance;

        [Export(typeof(Interface.IBrowserInfo))]
        public Interface.IBrowserInfo BrowserInfo => WinCore.BrowserInfo.Instance;

        [Export(typeof(Utility.IDefaultBrowserInfo))]
        public Utility.IDefaultBrowserInfo DefaultBrowserInfo => Utility.DefaultBrowser.Instance;
    }
}
