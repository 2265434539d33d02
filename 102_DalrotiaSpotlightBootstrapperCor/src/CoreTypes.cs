// The first commit's core uses these types but does not declare them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Text;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dalrotia.Functional
{
    /// <summary>A value that may be absent.</summary>
    public struct Maybe<T>
    {
        /// <summary>
        /// Nothing reads this field unless HasValue is true; for None it holds default(T).
        /// </summary>
        private readonly T _value;

        private Maybe(T value)
        {
            _value = value;
            // A null value makes the Maybe empty, so Some(null) and an implicit conversion from
            // null both give None.
            HasValue = value != null;
        }

        /// <summary>
        /// The default struct has HasValue false, so an uninitialised Maybe&lt;T&gt; field also
        /// reads as None.
        /// </summary>
        public static Maybe<T> None => default;

        public bool HasValue { get; }

        public static Maybe<T> Some(T value) => new Maybe<T>(value);

        /// <summary>
        /// Exactly one of the two delegates runs: some with the value when HasValue is true,
        /// otherwise none.
        /// </summary>
        public TResult Match<TResult>(Func<T, TResult> some, Func<TResult> none) => HasValue ? some(_value) : none();

        public void Match(Action<T> some, Action none)
        {
            if (HasValue)
                some(_value);
            else
                none();
        }

        public void MatchSome(Action<T> some)
        {
            if (HasValue)
                some(_value);
        }

        /// <summary>
        /// Any T converts to Maybe&lt;T&gt;, so a method returning Maybe&lt;TrackingIdInfo&gt; can
        /// return a TrackingIdInfo directly; a null reference still becomes None.
        /// </summary>
        public static implicit operator Maybe<T>(T value) => new Maybe<T>(value);

        /// <summary>
        /// Maybe.None has no type parameter, and this conversion lets it be returned as
        /// Maybe&lt;T&gt; for any T.
        /// </summary>
        public static implicit operator Maybe<T>(Maybe.NoneValue none) => default;
    }

    public static class Maybe
    {
        public struct NoneValue { }

        public static NoneValue None => default;

        public static Maybe<T> Some<T>(T value) => Maybe<T>.Some(value);

        /// <summary>
        /// Empty items are filtered out first, so the none branch of Match never runs here. The
        /// result is lazy and is evaluated again each time it is enumerated.
        /// </summary>
        public static IEnumerable<T> GetItemsWithValue<T>(this IEnumerable<Maybe<T>> items) =>
            items.Where(item => item.HasValue).Select(item => item.Match(value => value, () => default(T)));
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.Rest
{
    public class RestError
    {
        [JsonProperty("code")] public string Code { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }

    /// <summary>A reply: status, headers, the body (as text or read from JSON) and the backend's error object.</summary>
    public class RestResponse<T>
    {
        public HttpStatusCode StatusCode { get; set; }
        /// <summary>
        /// Only 200 to 299 count as success. A 304 or a 404 is unsuccessful, and the body is not
        /// read for it.
        /// </summary>
        public bool IsSuccessful => (int)StatusCode >= 200 && (int)StatusCode < 300;
        public T Body { get; set; }
        /// <summary>
        /// Header names are compared ignoring case, so "content-type" and "Content-Type" find the
        /// same entry.
        /// </summary>
        public IDictionary<string, string> Headers { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public RestError Error { get; set; }
    }

    public class RestResponse : RestResponse<string> { }

    public class HeadersBuilder : Dictionary<string, string>
    {
        public HeadersBuilder JsonContentType()
        {
            this["Content-Type"] = "application/json";
            return this;
        }
    }

    public class HttpResponse : IHttpResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public bool IsSuccessful => (int)StatusCode >= 200 && (int)StatusCode < 300;
        public string Content { get; set; }
    }

    /// <summary>JSON over HTTP with HttpWebRequest; non-success codes come back as responses, not exceptions.</summary>
    [ExportEx(typeof(IRestClient))]
    public class RestClient : IRestClient
    {
        /// <summary>
        /// GET sends no body, so no request stream is opened, and the reply text is kept as it is.
        /// </summary>
        public RestResponse Get(Uri uri) => Send<RestResponse, string>(uri, "GET", null, null, text => text);

        public RestResponse<TResponseBody> Post<TRequestBody, TResponseBody>(Uri uri, TRequestBody data)
            where TRequestBody : class where TResponseBody : class =>
            Send<RestResponse<TResponseBody>, TResponseBody>(uri, "POST", JsonConvert.SerializeObject(data), null, JsonConvert.DeserializeObject<TResponseBody>);

        /// <summary>
        /// A string argument is sent exactly as given. Any other object is serialised to JSON, and
        /// the reply body is kept as raw text.
        /// </summary>
        public RestResponse<string> Post<TRequestBody>(Uri uri, TRequestBody data, Dictionary<string, string> headers) where TRequestBody : class =>
            Send<RestResponse<string>, string>(uri, "POST", data as string ?? JsonConvert.SerializeObject(data), headers, text => text);

        private static TResponse Send<TResponse, TBody>(Uri uri, string method, string body, Dictionary<string, string> headers, Func<string, TBody> read)
            where TResponse : RestResponse<TBody>, new()
        {
            // Each call creates a new request, and no state is shared between calls.
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Accept = "application/json";
            request.ContentType = "application/json";
            // The JSON defaults are set first, so a caller's headers replace them. Content-Type
            // goes through the ContentType property because HttpWebRequest rejects it as a
            // restricted header in the Headers collection.
            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    request.ContentType = header.Value;
                else
                    request.Headers[header.Key] = header.Value;
            }
            // The body is written as UTF-8 bytes. The stream is closed before GetResponse, which
            // the request requires.
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }

            HttpWebResponse webResponse;
            try
            {
                // HttpWebRequest throws for 4xx and 5xx replies. Those carry a response and are
                // handled below; failures without any response, such as a failed connection or
                // name lookup, are not caught and reach the caller.
                webResponse = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse errorResponse)
            {
                // The error response is read the same way as a successful one, so callers check
                // IsSuccessful and Error instead of catching.
                webResponse = errorResponse;
            }

            using (webResponse)
            using (var reader = new StreamReader(webResponse.GetResponseStream() ?? Stream.Null))
            {
                // The whole reply is read as text before anything is parsed, because both the
                // error reading and the body reader work on the same string.
                var text = reader.ReadToEnd();
                var response = new TResponse { StatusCode = webResponse.StatusCode, Error = ReadError(text) };
                // The body is parsed only for a 2xx reply with text. An empty 204 reply leaves
                // Body as null, and an error reply never goes through the body reader.
                if (response.IsSuccessful && text.Length > 0)
                    response.Body = read(text);
                // Response headers are copied into the case-insensitive dictionary; a name that
                // occurs twice keeps the last value written.
                foreach (string key in webResponse.Headers.Keys)
                    response.Headers[key] = webResponse.Headers[key];
                return response;
            }
        }

        // The backend's error object: {"error":{"code":..}} or {"code":..}.
        private static RestError ReadError(string text)
        {
            try
            {
                // For {"error":{"code":"x","message":"m"}} the inner object gives Code "x" and
                // Message "m". For {"code":"x"} the whole object is used. An array or a plain
                // value is not a JObject, so it gives null.
                var json = text.Length == 0 ? null : JToken.Parse(text) as JObject;
                // An object that has neither an "error" object nor a "code" key gives null, so a
                // normal successful reply has no Error.
                return (json?["error"] as JObject ?? (json?["code"] != null ? json : null))?.ToObject<RestError>();
            }
            catch (JsonException)
            {
                // Text that is not JSON, such as an HTML error page, makes Parse throw a
                // JsonReaderException, which derives from JsonException and gives null here.
                return null;
            }
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>Service control through ServiceController and sc.exe (Windows host).</summary>
    [ExportEx(typeof(IWindowsServiceUtils))]
    public class WindowsServiceUtils : IWindowsServiceUtils
    {
        /// <summary>SC_ACTION_TYPE; callers give it by name or by its number.</summary>
        public struct ScActionType
        {
            private readonly int _value;
            private ScActionType(int value) { _value = value; }
            /// <summary>
            /// The four values are the indexes of the names that ToString returns, and those names
            /// are the action words sc.exe expects in "actions=".
            /// </summary>
            public static readonly ScActionType None = 0, Restart = 1, Reboot = 2, Run = 3;
            public static implicit operator ScActionType(int value) => new ScActionType(value);
            /// <summary>
            /// The text comes from indexing the array, so only 0 to 3 have a name.
            /// </summary>
            public override string ToString() => new[] { "none", "restart", "reboot", "run" }[_value];
        }

        /// <summary>
        /// One failure action as sc.exe takes it. Delay is written unchanged after the type, and
        /// sc.exe reads it as milliseconds.
        /// </summary>
        public class ScAction
        {
            public ScActionType Type { get; set; }
            public int Delay { get; set; }
        }

        /// <summary>
        /// Start is called only when the service is not already running. In both cases the method
        /// then waits up to the timeout for the wanted status.
        /// </summary>
        public bool EnsureStarted(string serviceName, TimeSpan timeout) => Ensure(serviceName, timeout, ServiceControllerStatus.Running, s => s.Start());

        public bool EnsureStopped(string serviceName, TimeSpan timeout) => Ensure(serviceName, timeout, ServiceControllerStatus.Stopped, s => s.Stop());

        public bool TryGetStatus(string serviceName, out ServiceControllerStatus status)
        {
            // Stopped is only the fallback value. When the method returns false, status says
            // nothing about the service.
            status = ServiceControllerStatus.Stopped;
            try
            {
                using (var service = new ServiceController(serviceName))
                    status = service.Status;
                return true;
            }
            catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception || e is NotImplementedException) // Mono on Linux: no service manager
            {
                return false;
            }
        }

        /// <summary>
        /// sc.exe's exit code is ignored here, so a failed delete is not reported.
        /// </summary>
        public void Delete(string serviceName) => Sc($"delete \"{serviceName}\"");

        /// <summary>
        /// A service that is not installed makes reading Status throw InvalidOperationException, so
        /// Exists is true only when the status could be read.
        /// </summary>
        public bool Exists(string serviceName) => TryGetStatus(serviceName, out _);

        /// <summary>
        /// The executable path is wrapped in escaped quotes inside binPath, so a path with spaces
        /// stays one token: path C:\A B\x.exe with parameters "FallbackUpdater=true" gives binPath=
        /// "\"C:\A B\x.exe\" FallbackUpdater=true". Only this method reports sc.exe's result, by
        /// comparing the exit code to 0.
        /// </summary>
        public bool Install(string servicePath, string serviceParameters, string serviceName, string serviceDisplayName, ServiceStartMode mode) =>
            Sc($"create \"{serviceName}\" binPath= \"\\\"{servicePath}\\\" {serviceParameters}\" DisplayName= \"{serviceDisplayName}\" start= {StartType(mode)}") == 0;

        /// <summary>
        /// reset= 86400 sets the failure count to clear after one day without failures. Quotes in
        /// the command are escaped. Actions are joined as type/delay pairs: Restart with 60000 and
        /// then None with 0 give "restart/60000/none/0".
        /// </summary>
        public void SetFailureActions(string serviceName, string command, params ScAction[] actions) =>
            Sc($"failure \"{serviceName}\" reset= 86400 command= \"{command.Replace("\"", "\\\"")}\" actions= " +
               string.Join("/", actions.Select(a => $"{a.Type}/{a.Delay}")));

        public void SetServiceToStartAutomatically(string serviceName) => Sc($"config \"{serviceName}\" start= auto");

        public void SetServiceToStartDelayed(string serviceName) => Sc($"config \"{serviceName}\" start= delayed-auto");

        public void Disable(string serviceName) => Sc($"config \"{serviceName}\" start= disabled");

        /// <summary>
        /// Any mode other than Automatic or Disabled, such as Manual, maps to "demand".
        /// </summary>
        private static string StartType(ServiceStartMode mode) =>
            mode == ServiceStartMode.Automatic ? "auto" : mode == ServiceStartMode.Disabled ? "disabled" : "demand";

        private bool Ensure(string serviceName, TimeSpan timeout, ServiceControllerStatus wanted, Action<ServiceController> change)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    // A service already in the wanted status is not asked to change. WaitForStatus
                    // then returns at once.
                    if (service.Status != wanted)
                        change(service);
                    // If the wanted status is not reached within the timeout, the TimeoutException
                    // is caught below and the method answers false.
                    service.WaitForStatus(wanted, timeout);
                    return true;
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception || e is System.ServiceProcess.TimeoutException)
            {
                return false;
            }
        }

        private static int Sc(string arguments)
        {
            // sc.exe is taken from the system directory and not found through PATH.
            var path = Path.Combine(Environment.SystemDirectory, "sc.exe");
            using (var process = Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                // The caller blocks until sc.exe exits, so the next call sees the change already
                // made.
                return process.ExitCode;
            }
        }
    }

    /// <summary>
    /// The parts of the tracking id from the setup file name (which allows only a-z, 0-9 and '-' in a field), written as
    /// "&lt;clientId&gt;-&lt;clientIdTime&gt;-&lt;sessionId&gt;-&lt;sessionNumber&gt;[-&lt;gdId&gt;]"; the GA client id is the first two joined by a dot.
    /// </summary>
    public class TrackingIdInfo
    {
        public string ClientId { get; private set; }
        public string SessionId { get; private set; }
        public string SessionNumber { get; private set; }
        public string GdId { get; private set; }

        public static Functional.Maybe<TrackingIdInfo> Create(string trackingId)
        {
            // Null, empty or whitespace input gives None. Any other text gives an info object,
            // even if some of its parts are missing.
            if (string.IsNullOrWhiteSpace(trackingId))
                return Functional.Maybe.None;
            // For "abc-123-s1-4" the parts are abc, 123, s1 and 4, which give ClientId "abc.123",
            // SessionId "s1", SessionNumber "4" and GdId null.
            var parts = trackingId.Split('-');
            // A missing or empty part becomes null, so "abc-123--4" leaves SessionId null.
            string Part(int index) => parts.Length > index && parts[index].Length > 0 ? parts[index] : null;
            // ClientId needs at least two parts; "abc" alone gives null. The object converts
            // implicitly into a Maybe that has a value.
            return new TrackingIdInfo
            {
                ClientId = parts.Length > 1 ? parts[0] + "." + parts[1] : null,
                SessionId = Part(2),
                SessionNumber = Part(3),
                GdId = Part(4)
            };
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel
{
    public interface IMixpanelLogger : Dalrotia.Common.Mixpanel.Logging.ILogger { }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download
{
    public interface IFallbackUpdaterDownloadInfoProvider : IDownloadInfoProvider { }

    public interface ISpeedupDownloadInfoProvider : IDownloadInfoProvider { }

    public interface IWebView2DownloadInfoProvider : IDownloadInfoProvider { }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    public interface IProtectionSdkPackageInfoCreator : IPackageInfoCreator { }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    public interface IAvirastPackageInfoCreator : Deployment.PackageInfoCreators.IPackageInfoCreator { }

    public interface IMigrationToolPackageInfoCreator : Deployment.PackageInfoCreators.IPackageInfoCreator { }

    public interface IEnableFeaturesToolPackageInfoCreator : Deployment.PackageInfoCreators.IPackageInfoCreator { }

    public interface IHealthCheckToolPackageInfoCreator : Deployment.PackageInfoCreators.IPackageInfoCreator { }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    /// <summary>What one deployment acts on: its packages, the checks to run first and the install order.</summary>
    public class DeploymentInfo
    {
        /// <summary>
        /// Both lists start empty, so code reading an info object that was never filled gets no
        /// packages and no checks instead of null.
        /// </summary>
        public List<PackageInfo> PackageInfos { get; set; } = new List<PackageInfo>();
        public List<IVerificationInfo> VerificationInfo { get; set; } = new List<IVerificationInfo>();
        /// <summary>
        /// Nothing is set by default, so a reader must allow for a null comparer.
        /// </summary>
        public IComparer<PackageInfo> PackageInfoComparer { get; set; }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders
{
    /// <summary>
    /// The package sets of each action, taken from the deployment info creator and checked with the engine's detector:
    /// installed = detected; outdated = installed but its update detection (the current version) not found;
    /// repair uninstalls and reinstalls by each package's repair type.
    /// </summary>
    [ExportEx(typeof(IPackagesProvider))]
    [ExportEx(typeof(IRollbackPackagesProvider))]
    [ExportEx(typeof(IUpdatePackagesProvider))]
    [ExportEx(typeof(IRepairPackagesProvider))]
    internal sealed class PackagesProvider : IPackagesProvider, IRollbackPackagesProvider, IUpdatePackagesProvider, IRepairPackagesProvider
    {
        private readonly IDeploymentInfoCreator _deploymentInfoCreator;
        private readonly Engine.Detection.IDetector _detector;

        public PackagesProvider(IDeploymentInfoCreator deploymentInfoCreator, Engine.Detection.IDetector detector)
        {
            _deploymentInfoCreator = deploymentInfoCreator;
            _detector = detector;
        }

        /// <summary>
        /// Every method builds the deployment info again from the creator and runs detection again;
        /// nothing is cached between calls.
        /// </summary>
        public ICollection<PackageInfo> GetAll() => _deploymentInfoCreator.CreateUnfiltered().PackageInfos;

        public ICollection<PackageInfo> GetApplicableForDeployment() => _deploymentInfoCreator.CreateDeploymentInfo().PackageInfos;

        public ICollection<PackageInfo> GetForIds(IEnumerable<string> packageIds) => _deploymentInfoCreator.CreateForPackageIds(packageIds).PackageInfos;

        /// <summary>
        /// Installed packages are taken from the unfiltered set, so a package that the current
        /// deployment would skip is still found when it is present.
        /// </summary>
        public ICollection<PackageInfo> GetInstalled() => GetAll().Where(IsInstalled).ToList();

        /// <summary>
        /// A package is outdated only when it is detected as installed, has update detection info,
        /// and that detection does not find the current version. A package without update detection
        /// info is never outdated.
        /// </summary>
        public ICollection<PackageInfo> GetOutdatedPackages() =>
            GetApplicableForDeployment().Where(p => IsInstalled(p) && p.UpdateDetectionInfo != null && !_detector.Detect(p.UpdateDetectionInfo).IsInstalled).ToList();

        // Rollback removes what the deployment put on the machine; update and repair uninstall by repair type.
        ICollection<PackageInfo> IRollbackPackagesProvider.GetPackagesToUninstall() => GetApplicableForDeployment().Where(IsInstalled).ToList();

        /// <summary>
        /// Only the outdated packages whose repair type has the Uninstall bit are removed before
        /// the update installs them again.
        /// </summary>
        ICollection<PackageInfo> IUpdatePackagesProvider.GetPackagesToUninstall() =>
            GetOutdatedPackages().Where(p => (p.RepairType & RepairType.Uninstall) != 0).ToList();

        /// <summary>
        /// A package whose repair type has both bits is uninstalled here and then installed again
        /// by GetPackagesToRepair.
        /// </summary>
        ICollection<PackageInfo> IRepairPackagesProvider.GetPackagesToUninstall() =>
            GetApplicableForDeployment().Where(p => IsInstalled(p) && (p.RepairType & RepairType.Uninstall) != 0).ToList();

        /// <summary>
        /// The installed state is not checked here, so a package with the Install bit is deployed
        /// whether or not it is present.
        /// </summary>
        public ICollection<PackageInfo> GetPackagesToRepair() =>
            GetApplicableForDeployment().Where(p => (p.RepairType & RepairType.Install) != 0).ToList();

        /// <summary>
        /// A package without detection info always counts as not installed.
        /// </summary>
        private bool IsInstalled(PackageInfo package) => package.DetectionInfo != null && _detector.Detect(package.DetectionInfo).IsInstalled;
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    /// <summary>SHA-2 signed installers run on Windows 8 and later, and on Windows 7 from Service Pack 1.</summary>
    [ExportEx(typeof(ISha2AvailabilityProvider))]
    public class Sha2AvailabilityProvider : ISha2AvailabilityProvider
    {
        private readonly IEnvironment _environment;

        public Sha2AvailabilityProvider(IEnvironment environment) { _environment = environment; }

        public bool IsAvailable()
        {
            var os = _environment.OSVersion;
            // Non-NT platforms always count as available. Version 6.2 and later is available, and
            // 6.1 only with a service pack string. For example, 6.1 with "Service Pack 1" is true,
            // 6.1 with an empty string is false, and 6.0 is false.
            return os.Platform != PlatformID.Win32NT || os.Version >= new Version(6, 2) ||
                   (os.Version >= new Version(6, 1) && !string.IsNullOrEmpty(os.ServicePack));
        }
    }

    /// <summary>The package named by "Package=" on the command line is the one repaired alone.</summary>
    [ExportEx(typeof(ISingleRepairPackage))]
    internal sealed class SingleRepairPackage : ISingleRepairPackage
    {
        private readonly Helper.IProgramOptions _options;

        public SingleRepairPackage(Helper.IProgramOptions options) { _options = options; }

        /// <summary>
        /// This is the option's value exactly as parsed; no check is made that such a package
        /// exists.
        /// </summary>
        public string PackageId => _options.Package;
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>Antivirus products other than Dalrotia's that Security Center reports.</summary>
    [ExportEx(typeof(IThirdPartyAntivirusDetector))]
    public class ThirdPartyAntivirusDetector : IThirdPartyAntivirusDetector
    {
        private readonly IWindowsSecurityCenter _securityCenter;

        public ThirdPartyAntivirusDetector(IWindowsSecurityCenter securityCenter) { _securityCenter = securityCenter; }

        public bool IsInstalled() => GetInstalledAntivirusNames().Any();

        /// <summary>
        /// Products with a null name, or whose name contains the excluded brand string in any
        /// letter case, are dropped. The list is built at once, so each call queries Security
        /// Center exactly once.
        /// </summary>
        public IEnumerable<string> GetInstalledAntivirusNames() =>
            _securityCenter.GetAvProducts().Select(p => p.DisplayName).Where(n => n != null && n.IndexOf("Dalrotia", StringComparison.OrdinalIgnoreCase) < 0).ToList();
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.MigrationCleanup
{
    /// <summary>
    /// The fallback is the bootstrapper copied beside the migration cleanup service's path and registered as that service
    /// (it finishes the cleanup if the migration is interrupted); the hints are the older products' start menu entries.
    /// </summary>
    [ExportEx(typeof(IAvirastMigrationCleanup))]
    internal sealed class AvirastMigrationCleanup : IAvirastMigrationCleanup
    {
        private readonly IMigrationCleanupWindowsService _service;
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly IStartMenuCleaner _startMenuCleaner;
        private readonly Logging.ILogger _logger = Logging.LoggerFactory.GetLogger<AvirastMigrationCleanup>();

        public AvirastMigrationCleanup(IMigrationCleanupWindowsService service, IFileSystemUtils fileSystemUtils, IStartMenuCleaner startMenuCleaner)
        {
            _service = service;
            _fileSystemUtils = fileSystemUtils;
            _startMenuCleaner = startMenuCleaner;
        }

        public void CreateCleanupFallback()
        {
            try
            {
                // The target directory is created before the copy, because copying into a missing
                // folder would fail.
                _fileSystemUtils.CreateDirectory(Path.GetDirectoryName(_service.ExecutablePath));
                // The running entry executable is copied over any older copy. This works only when
                // the entry assembly has a file location.
                _fileSystemUtils.CopyFile(System.Reflection.Assembly.GetEntryAssembly().Location, _service.ExecutablePath, true);
                // A failed install is only logged. Neither method here throws, so the migration
                // goes on without the fallback.
                if (!_service.Install())
                    _logger.Warn("Couldn't install the migration cleanup service");
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Couldn't create the migration cleanup fallback");
            }
        }

        public void RemoveCleanupFallback()
        {
            // The service is removed first, and then its folder, which holds the copied
            // executable.
            _service.Uninstall();
            // The directory delete is attempted recursively, and its outcome is not reported.
            _fileSystemUtils.TryDeleteDirectory(Path.GetDirectoryName(_service.ExecutablePath), true);
        }

        public void RemoveProductHints() => _startMenuCleaner.CleanLegacyDalrotiaEntries();
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>Tasks in the root folder of the Windows Task Scheduler (TaskScheduler package); a failed call is logged and answers false.</summary>
    [ExportEx(typeof(IWindowsTaskScheduler))]
    internal sealed class WindowsTaskScheduler : IWindowsTaskScheduler
    {
        private readonly Logging.ILogger _logger = Logging.LoggerFactory.GetLogger<WindowsTaskScheduler>();

        public bool CreateTask(string taskName, Microsoft.Win32.TaskScheduler.TaskDefinition taskDefinition) =>
            Call(taskName, ts => ts.RootFolder.RegisterTaskDefinition(taskName, taskDefinition) != null);

        /// <summary>
        /// With false, the library does not throw for a task that is missing, so deleting a missing
        /// task still answers true.
        /// </summary>
        public bool DeleteTask(string taskName) => Call(taskName, ts => { ts.RootFolder.DeleteTask(taskName, false); return true; });

        /// <summary>
        /// The bool from Call is dropped. A missing task, or one whose Run returns null, passes
        /// without a signal.
        /// </summary>
        public void RunTask(string taskName) => Call(taskName, ts => ts.GetTask(taskName)?.Run() != null);

        public bool TaskExists(string taskName) => Call(taskName, ts => ts.GetTask(taskName) != null);

        private bool Call(string taskName, Func<Microsoft.Win32.TaskScheduler.TaskService, bool> call)
        {
            // Off Windows the library cannot start, and a TaskService whose constructor failed ends the process from its finalizer.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                _logger.Warn($"No Task Scheduler on this host: {taskName} is not handled");
                return false;
            }
            try
            {
                // A new TaskService is opened and disposed for every call, so no connection is
                // held between calls.
                using (var ts = new Microsoft.Win32.TaskScheduler.TaskService())
                    return call(ts);
            }
            catch (Exception e)
            {
                _logger.Warn(e, $"Task Scheduler call for {taskName} failed");
                return false;
            }
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser
{
    /// <summary>The secure browser is offered to setups run in its experiment (the file name's source-experiment part).</summary>
    [ExportEx(typeof(ISecureBrowserOffer))]
    internal sealed class SecureBrowserOffer : ISecureBrowserOffer
    {
        private readonly IExperimentProvider _experimentProvider;

        public SecureBrowserOffer(IExperimentProvider experimentProvider) { _experimentProvider = experimentProvider; }

        public bool IsEnabled => _experimentProvider.HasExperiment(KnownExperiments.SecureBrowser);
    }

    /// <summary>The user's choice on the secure browser offer, kept in the bootstrapper's registry key; no choice means Skip.</summary>
    [ExportEx(typeof(IInstallDecision))]
    internal sealed class InstallDecision : IInstallDecision
    {
        /// <summary>
        /// The value is the enum member's name as text, as written by Set.
        /// </summary>
        private const string ValueName = "InstallSecureBrowser";
        private readonly IBootstrapperRegistry _registry;

        public InstallDecision(IBootstrapperRegistry registry) { _registry = registry; }

        public void Set(InstallBehavior installBehavior) => _registry.Write(ValueName, installBehavior.ToString());

        /// <summary>
        /// A missing value reads as "Skip". Parsing ignores case, and text that does not parse also
        /// gives Skip, so Get always returns a member.
        /// </summary>
        public InstallBehavior Get() => Enum.TryParse(_registry.Read(ValueName, nameof(InstallBehavior.Skip)), true, out InstallBehavior behavior) ? behavior : InstallBehavior.Skip;

        public void Clear() => _registry.Delete(ValueName);
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.Retry
{
    /// <summary>
    /// Runs the action on a background thread; after a failure it waits and tries again, up to maxRetries attempts
    /// in all (the openers: "fails on first attempt, wait 2 seconds and try again, if it fails again" the fallback),
    /// then the fallback; the completion runs last in every case.
    /// </summary>
    [ExportEx(typeof(IRetryPolicyBuilder))]
    [DryIoc.Attributes.Reuse(DryIoc.Attributes.ReuseType.Transient)]
    internal sealed class RetryPolicyBuilder : IRetryPolicyBuilder, IAsyncRetryPolicy
    {
        /// <summary>
        /// This is zero until WithWaitAndRetry is called, so retries then follow each other without
        /// a pause.
        /// </summary>
        private TimeSpan _delay;
        /// <summary>
        /// The default of 1 means one attempt and then the fallback when no wait-and-retry is
        /// configured.
        /// </summary>
        private uint _maxRetries = 1;
        private Action<Exception, uint> _onError;
        private Action _fallback;
        private Action<Exception> _onFallbackError;
        private Action _onCompletion;

        public IRetryPolicyBuilder WithWaitAndRetry(TimeSpan delay, uint maxRetries, Action<Exception, uint> onError)
        {
            (_delay, _maxRetries, _onError) = (delay, maxRetries, onError);
            return this;
        }

        public IRetryPolicyBuilder WithFallback(Action action, Action<Exception> onError)
        {
            (_fallback, _onFallbackError) = (action, onError);
            return this;
        }

        public IRetryPolicyBuilder WithCompletion(Action onCompletion)
        {
            _onCompletion = onCompletion;
            return this;
        }

        /// <summary>
        /// Build returns this same instance. A With call made after Build still changes the policy
        /// already handed out, and the transient reuse gives each resolve its own builder.
        /// </summary>
        public IAsyncRetryPolicy Build() => this;

        /// <summary>
        /// ExecuteAsync returns at once. All attempts, the fallback and the completion run in order
        /// on one thread-pool task, and the Task is not handed back.
        /// </summary>
        public void ExecuteAsync(Action action) => System.Threading.Tasks.Task.Run(() =>
        {
            for (uint attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    break;
                }
                catch (Exception e)
                {
                    // The attempt number starts at 1. With maxRetries 2 and a 2-second delay, two
                    // failures give onError with 1, a 2-second wait, onError with 2, then the
                    // fallback, then the completion.
                    _onError?.Invoke(e, attempt);
                    // maxRetries 0 stops after the first attempt, just as 1 does, because 1 is
                    // already greater than or equal to 0.
                    if (attempt >= _maxRetries)
                    {
                        // An exception from the fallback goes to its own handler and does not
                        // leave the loop. Without a handler it is dropped.
                        try { _fallback?.Invoke(); }
                        catch (Exception fallbackError) { _onFallbackError?.Invoke(fallbackError); }
                        break;
                    }
                    // The wait blocks the worker thread for the whole delay, and it happens only
                    // between attempts, never after the last one.
                    System.Threading.Thread.Sleep(_delay);
                }
            }
            // The completion runs once after a success or after the fallback, never once per
            // attempt.
            _onCompletion?.Invoke();
        });
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Writes the uninstall entries of the installed packages: a package's own uninstaller entry (the global
    /// uninstaller, e.g. "Dalrotia Security") where it has one, and SystemComponent=1 on the uninstall keys of the
    /// packages that are system components, so that only the global uninstaller is listed.
    /// </summary>
    [ExportEx(typeof(ISystemComponentHelper))]
    internal sealed class SystemComponentHelper : ISystemComponentHelper
    {
        private readonly Engine.Registration.IUninstallerRegistrar _uninstallerRegistrar;
        private readonly Engine.Registration.IUninstallSystemComponentSetterFactory _setterFactory;

        public SystemComponentHelper(Engine.Registration.IUninstallerRegistrar uninstallerRegistrar, Engine.Registration.IUninstallSystemComponentSetterFactory setterFactory)
        {
            _uninstallerRegistrar = uninstallerRegistrar;
            _setterFactory = setterFactory;
        }

        public void RegisterSystemComponents(IEnumerable<PackageInfo> packageInfos)
        {
            // Only application packages are considered; other package kinds are skipped without
            // notice.
            foreach (var package in packageInfos.OfType<ApplicationPackageInfo>())
            {
                // The uninstaller entry and the system component flag are independent, so one
                // package may get both, either one, or neither.
                if (package.UninstallerRegistrationInfo != null)
                    _uninstallerRegistrar.RegisterUninstaller(package.UninstallerRegistrationInfo);
                // The flag is set only when the package is detected through an uninstall key,
                // because the setter is created from that key's info.
                if (package.IsSystemComponent && package.DetectionInfo is UninstallKeyDetectionInfo info)
                    RegisterSystemComponent(info);
            }
        }

        /// <summary>
        /// The factory builds a setter for that one key, and the value written is always true.
        /// </summary>
        public void RegisterSystemComponent(UninstallKeyDetectionInfo info) => _setterFactory.Create(info).SetSystemComponentValue(true);
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>Loads an XML file (the Connect client's settings files); null when it is missing or unreadable.</summary>
    [ExportEx(typeof(IXmlLoader))]
    internal sealed class XmlLoader : IXmlLoader
    {
        public System.Xml.Linq.XDocument TryLoad(string path)
        {
            try
            {
                // Only the three exception kinds below give null. Any other exception from Load,
                // such as a bad argument, reaches the caller.
                return System.Xml.Linq.XDocument.Load(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException)
            {
                return null;
            }
        }
    }
}
