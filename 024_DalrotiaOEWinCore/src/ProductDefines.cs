namespace Dalrotia.OE.WinCore
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Class with common static product values.
    /// </summary>
    public static class ProductDefines
    {
        /// <summary>
        /// Represents the product folder name.
        /// </summary>
        public const string ProductFolderName = "Launcher";

        /// <summary>
        /// Represents the path to the product binaries.
        /// </summary>
        public const string ProductPath = @"Dalrotia\Launcher";

        /// <summary>
        /// Represents the service host process name.
        /// </summary>
        public const string ServiceHostProcessName = @"Dalrotia.ServiceHost";

        /// <summary>
        /// Represents the service host assembly name.
        /// </summary>
        public const string ServiceHostAssemblyName = ServiceHostProcessName + ".exe";

        /// <summary>
        /// Name of the VS HOST ServiceHost process (starts with small letter to match process name).
        /// </summary>
        public const string ServiceHostVsHostProcessName = ServiceHostProcessName + ".vshost.exe";

        /// <summary>
        /// Name of the Service Host that is used to identify it in the ACP.
        /// </summary>
        public const string ServiceHostIdentifier = ServiceHostProcessName;

        /// <summary>
        /// Gets the ServiceHost description.
        /// </summary>
        public static string ServiceHostDescription { get { return "Service Host for Dalrotia"; } }

        /// <summary>
        /// Name of the Service Host that is used to display it in the ACP.
        /// </summary>
        public const string ServiceHostDisplayName = "Dalrotia Service Host";

        /// <summary>
        /// Service Host Assembly Title.
        /// </summary>
        public const string ServiceHostAssemblyTitle = "Dalrotia Service Host";

        /// <summary>
        /// Process name of the Systray.
        /// </summary>
        public const string SystrayProcessName = @"Dalrotia.Systray";

        /// <summary>
        /// Assembly name of the Systray.
        /// </summary>
        public const string SystrayAssemblyName = SystrayProcessName + ".exe";

        /// <summary>
        /// Assembly title of the Systray.
        /// </summary>
        public const string SystrayAssemblyTitle = "Dalrotia";

        /// <summary>
        /// The systray start trigger process name.
        /// </summary>
        public const string SystrayStartTriggerProcessName = @"Dalrotia.SystrayStartTrigger";

        /// <summary>
        /// The systray start trigger assembly name.
        /// </summary>
        public const string SystrayStartTriggerAssemblyName = SystrayStartTriggerProcessName + ".exe";

        /// <summary>
        /// Name of the external messenger tool.
        /// </summary>
        public const string MessengerFileName = @"Dalrotia.Messenger.exe";

        /// <summary>
        /// Name of the xml semaphore that is shared between systray and servicehost.
        /// </summary>
        public const string SemaphoreXmlStorageName = @"Global\DalrotiaLauncherXmlStorage";

        /// <summary>
        /// Name of the mutex that is used by the service host to signalize that it is ready.
        /// </summary>
        public const string ServiceHostInitializedMutexName = @"Global\Dalrotia.ServiceHost.Initialized";

        /// <summary>
        /// Name of the mutex that indicates if the systray icon has been shown.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public static string SystrayIconShownEventName { get { return @"Global\Dalrotia.TrayIconShown." + System.Diagnostics.Process.GetCurrentProcess().SessionId; } }

        /// <summary>
        /// Name of the mutex that indicates that the launcher is ready and the user is able to start tasks.
        /// </summary>
        public const string MutexLauncherIsReadyName = @"Global\DalrotiaLauncherIsReady";

        /// <summary>
        /// Name of the named pipe that handles admin only messages.
        /// </summary>
        public const string NamedPipeAdminMessengerName = @"Dalrotia.CommunicatorAdminPipe";

        /// <summary>
        /// Name of the named pipe that handles internal messages between launcher components.
        /// </summary>
        public const string NamedPipeMessengerName = @"Dalrotia.Launcher.CommunicatorPipe";

        /// <summary>
        /// Name of the named pipe that handles messages between launcher and other processes.
        /// </summary>
        public const string NamedPipeExternalCommunicationName = @"Dalrotia.ExternalCommunicationTaskPipe";

        /// <summary>
        /// Gets the product name.
        /// </summary>
        public const string ProductName = "Dalrotia";

        /// <summary>
        /// Gets the name of the named pipe used for service host <-> systray communication.
        /// </summary>
        public const string NamedPipeWcfServiceName = "net.pipe://localhost/" + ServiceHostIdentifier;

        /// <summary>
        /// Gets the name of the WCF channel
        /// </summary>
        public const string NamedPipeWcfChannelName = "EE8538AB-524C-4D52-9DF0-937B9120C496";

        /// <summary>
        /// Gets the complete service host named pipe URL.
        /// </summary>
        public const string NamedPipeWcfFullName = NamedPipeWcfServiceName + "/" + NamedPipeWcfChannelName;

        /// <summary>
        /// Gets the name of the WCF channel.
        /// </summary>
        public const string AcpNamedPipeWcfChannelName = "5499CD52-6C9C-4EB8-B5A3-3E4730C278C4";

        /// <summary>
        /// Gets the complete service host named pipe URL.
        /// </summary>
        public const string AcpNamedPipeWcfFullName = NamedPipeWcfServiceName + "/" + AcpNamedPipeWcfChannelName;

        /// <summary>
        /// Gets the name of the named pipe The ACP endpoint will be using.
        /// </summary>
        public const string AcpNamedPipeName = "Dalrotia.Launcher.AcpNamedPipe";

        /// <summary>
        /// Width of the html UI viewport.
        /// </summary>
        public const int HtmlUiWidth = 720;

        /// <summary>
        /// Height of the html UI viewport.
        /// </summary>
        public const int HtmlUiHeight = 560;

        /// <summary>
        /// Gets the cache config file name.
        /// </summary>
        public const string LauncherCacheConfigFileName = @"launcher.cache.config.json";

        /// <summary>
        /// Gets the cache storage file name (in Lite DB format).
        /// </summary>
        public const string LauncherCacheStorageFileName = @"launcher.cache.litedb";

        /// <summary>
        /// Gets the Smart cache storage file name (in Lite DB format).
        /// </summary>
        public const string LauncherSmartCacheStorageFileName = @"launcher.smartCache.litedb";

        /// <summary>
        /// Gets the partner ID that is shared by the update server the ACP.
        /// </summary>
        public const string PartnerId = "dalrotia";

        /// <summary>
        /// Gets the company name.
        /// </summary>
        public const string CompanyName = "Dalrotia";

        /// <summary>
        /// Gets the company folder name.
        /// </summary>
        public const string CompanyFolderName = "Dalrotia";

        /// <summary>
        /// Gets the product long name.
        /// </summary>
        public const string ProductLongName = "Dalrotia";
    }
}
