/*
 * Runs one digital-traces command chosen on the command line and turns its outcome into the
 * process exit code. Main logs the first argument and handles the "-umh" session-file case. It
 * then builds a Unity container, which InitializeServices fills with the database module, the
 * backends and the named commands. The first argument, normalized by TrimCmdArg, is looked up as a
 * registration name, and the optional second argument becomes the session number passed to
 * Execute. Errors are logged and written to an error report, either by Main's catch block or by
 * the unhandled-exception handler.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Host.Backends;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using System;
using System.Linq;
using System.Threading;

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
  internal class Program
  {
    /// <summary>
    /// Each command is registered as a container-controlled singleton under its lowercased type
    /// name, so the name must match what TrimCmdArg produces; for example "/BrowserCacheScanner"
    /// becomes "browsercachescanner". A command left out here is reported by Main as unsupported.
    /// </summary>
    private static void RegisterCommands(IUnityContainer container)
    {
      container.RegisterType<IDigitalTracesCommand, BrowserCacheScanner>("BrowserCacheScanner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, BrowserCacheCleaner>("BrowserCacheCleaner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, BrowserCookiesScanner>("BrowserCookiesScanner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, BrowserCookiesCleaner>("BrowserCookiesCleaner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, BrowserHistoryScanner>("BrowserHistoryScanner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, BrowserHistoryCleaner>("BrowserHistoryCleaner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, BrowserSessionInputScanner>("BrowserSessionInputScanner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, BrowserSessionInputCleaner>("BrowserSessionInputCleaner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, ChatLogsSkypeScanner>("ChatLogsSkypeScanner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, ChatLogsSkypeCleaner>("ChatLogsSkypeCleaner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, MSOfficeHistoryScanner>("MSOfficeHistoryScanner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, WindowsHistoryScanner>("WindowsHistoryScanner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, ApplicationHistoryScanner>("ApplicationHistoryScanner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, ApplicationUsageCleaner>("ApplicationUsageCleaner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
      container.RegisterType<IDigitalTracesCommand, ExplorerHistoryScanner>("ExplorerHistoryScanner".ToLower(), (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0]);
    }

    private static void Main(string[] args)
    {
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Program.CurrentDomain_UnhandledException);
      try
      {
        // Substring(1) drops the first character as a switch prefix; for example
        // "-BrowserHistoryScanner" logs "Tool: BrowserHistoryScanner". With no arguments the
        // header is empty.
        string headerLine = args.Length > 0 ? "Tool: " + args[0].Substring(1) : "";
        Log.Init("PrivacyPal", "PrivacyPal", true); // 043's Log.Init has no header-line form (116's copy has): the line is logged next
        Log.Info(LogModule.DigitaltracesApp, headerLine, true);
        CommonFunctions.SetEnglishCulture();
        // Environment.Exit ends the process here with -2, so the lines below never see an empty
        // argument array.
        if (!args.Any<string>() || string.IsNullOrEmpty(args[0]))
        {
          Log.Error(LogModule.Digitaltraces, "No valid command line parameters");
          Environment.Exit(-2);
        }
        // This compares the raw argument, so only the exact lowercase "-umh" matches, unlike
        // command names, which go through TrimCmdArg first.
        if (args[0] == "-umh")
        {
          Log.Info(LogModule.DigitaltracesApp, "Creating session file", true);
          GlobalFunctions.WriteSessionFile();
          Environment.Exit(0);
        }
        using (UnityContainer container = new UnityContainer())
        {
          Program.InitializeServices((IUnityContainer) container);
          Program.UpdateThreadPoolSize();
          string name = Program.TrimCmdArg(args[0]);
          int result;
          // The session defaults to -1 when the second argument is absent or not an integer; for
          // example "5" gives 5 and "abc" gives -1.
          if (!int.TryParse(args.Length >= 2 ? Program.TrimCmdArg(args[1]) : "-1", out result))
            result = -1;
          if (((IUnityContainer) container).IsRegistered<IDigitalTracesCommand>(name))
          {
            Log.Verbose(LogModule.Digitaltraces, string.Format("Executing command {0} for session {1}", (object) name, (object) result));
            // Exit code 0 when Execute returns true and 1 when it returns false; because the
            // process exits here, the error below runs only for names that are not registered.
            Environment.Exit(((IUnityContainer) container).Resolve<IDigitalTracesCommand>(name, new ResolverOverride[0]).Execute(result) ? 0 : 1);
          }
          Log.Error(LogModule.Digitaltraces, "Unsupported command line parameter: " + name);
          Environment.Exit(-1);
        }
      }
      catch (Exception ex)
      {
        Log.Error(LogModule.Digitaltraces, "Unknown runtime error: " + ex.Message);
        CommonFunctions.CreateErrorReport(ex, "PrivacyPal", true);
        // -42 marks an exception that escaped Main's try block, after its error report has been
        // written.
        Environment.Exit(-42);
      }
    }

    /// <summary>
    /// Handles exceptions raised outside Main's try block. ExceptionObject need not be an
    /// Exception, so a non-Exception object is wrapped using its ToString text, letting the report
    /// always receive an Exception. The handler does not call Environment.Exit.
    /// </summary>
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      Exception ex = e.ExceptionObject as Exception;
      if (ex == null)
        ex = new Exception(e.ExceptionObject.ToString());
      Log.Error(LogModule.Digitaltraces, "Unhandled exception: " + ex.Message);
      CommonFunctions.CreateErrorReport(ex, "PrivacyPal", true);
    }

    private static void UpdateThreadPoolSize()
    {
      int workerThreads;
      int completionPortThreads;
      ThreadPool.GetMinThreads(out workerThreads, out completionPortThreads);
      // Raises the minimum worker thread count to 60 above its current value and leaves the
      // completion-port minimum unchanged; for example a minimum of 8 becomes 68, so the pool can
      // start up to that many workers on demand.
      Log.Info(LogModule.Application, "UpdateMinThreadPoolSize: " + (object) workerThreads + " -> " + (object) (workerThreads + 60), false);
      ThreadPool.SetMinThreads(workerThreads + 60, completionPortThreads);
    }

    /// <summary>
    /// Strips one leading "/", "\" or "-" before trimming, then trims and lowercases. Because the
    /// prefix check runs before Trim, " -Foo" keeps its dash and yields "-foo". Null or empty input
    /// yields an empty string, which matches no registration.
    /// </summary>
    private static string TrimCmdArg(string arg)
    {
      if (string.IsNullOrEmpty(arg))
        return string.Empty;
      if (arg.StartsWith("/") || arg.StartsWith("\\") || arg.StartsWith("-"))
        arg = arg.Substring(1);
      return arg.Trim().ToLower();
    }

    /// <summary>
    /// The database module is registered and initialized only if no module is already registered
    /// under its full type name. The backends use the default registration lifetime. Any error is
    /// logged and swallowed, so Main still goes on to look up the command name.
    /// </summary>
    private static void InitializeServices(IUnityContainer container)
    {
      try
      {
        Log.Verbose(LogModule.Backend, "Initializing services: Database");
        if (!((IUnityContainer) container).IsRegistered<IModule>(typeof (Database.Module).FullName))
        {
          IModule module = ((IUnityContainer) container.RegisterType<IModule, Database.Module>(typeof (Database.Module).FullName, (LifetimeManager) new ContainerControlledLifetimeManager(), new InjectionMember[0])).Resolve<IModule>(typeof (Database.Module).FullName, new ResolverOverride[0]);
          module.Initialize();
        }
        Log.Verbose(LogModule.Backend, "Initializing services: Misc");
        container.RegisterType<IRegistryBackend, RegistryBackend>(new InjectionMember[0]);
        container.RegisterType<IFileSystemBackend, FileSystemBackend>(new InjectionMember[0]);
        container.RegisterType<IDefinitionFileLoaderBackend, DefinitionFileLoaderBackend>(new InjectionMember[0]);
        Log.Verbose(LogModule.Backend, "Initializing services: Commands");
        Program.RegisterCommands(container);
      }
      catch (Exception ex)
      {
        Log.Error(LogModule.Application, "Initializing services error: " + ex.Message);
      }
    }
  }
}
