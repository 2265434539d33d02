/*
 * Starts the single-instance WPF application. The constructor sets up logging and routes unhandled
 * UI exceptions to the container's exception service. OnStartup applies the language and culture,
 * then hands any start page to an instance that is already running and ends the process. A first
 * instance instead enlarges the thread pool, builds the Unity container, brings up the exception
 * module before any other module, loads the modules and shows the main window modally. Window
 * messages from that window are acted on here and then rebroadcast through Messenger. OnExit and
 * Dispose release the single-instance guard.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Infrastructure.Exception;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Dalrotia.PrivacyPal.UI.Views;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Localization = Dalrotia.PrivacyPal.UI.Resources.Text.Localization; // not System.Windows.Localization
using SingleInstance = Dalrotia.Optimizer.Core.Common.Library.SingleInstance; // Optimizer's, in 043

namespace Dalrotia.PrivacyPal.UI.Application
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : IDisposable
    {
        /// <summary>
        /// WM_QUERYENDSESSION and WM_COPYDATA are the standard Win32 values; WM_USER_STARTAPP is
        /// WM_USER (0x0400) plus one, a private message.
        /// </summary>
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_USER_STARTAPP = 0x0401;
        private const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Created as a field initializer, so the guard exists before the constructor body runs;
        /// OnStartup reads IsFirst from it.
        /// </summary>
        private readonly SingleInstance _singleInstance = new SingleInstance("Dalrotia.PrivacyPal.UI.Application", true);

        private UnityContainer m_appContainer;

        public App()
        {
            Log.Init("PrivacyPal");
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        /// <summary>
        /// The exception is always logged, but it is marked handled only once the container exists
        /// and has IExceptionService registered; before that, WPF's default handling of an
        /// unhandled exception applies.
        /// </summary>
        void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Fatal(LogModule.UnhandledException, "App_DispatcherUnhandledException: " + e.Exception.Message + "\n" + e.Exception.StackTrace);
            if (m_appContainer != null
                && m_appContainer.IsRegistered<IExceptionService>()
                && e.Exception != null)
            {
                var exceptionService = m_appContainer.Resolve<IExceptionService>();
                exceptionService.HandleException(e.Exception, false);
                e.Handled = true;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Log.Info(LogModule.UI, "OnStartup...", false);
            base.OnStartup(e);

            // Must run before the culture lines, so that a one-time -lang choice is what
            // GetSelectedLanguage returns.
            SetLanguageFromCmdLineArgs();
            
            // set the current thread and thread pool culture with the selected language
            string cultureCode = Language.GetSelectedLanguage().CultureCode;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureCode);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureCode);
            TaskFactory.CultureCode = cultureCode;

            if (!_singleInstance.IsFirst)
            {
                // send the startup parameter to the already running instance and exit if currently
                // running by another user
                if (e.Args.Length >= 1)
                {
                    foreach (string arg in e.Args)
                    {
                        AppStartPage appStartPage = GlobalFunctions.ParamToAppStartPage(arg);
                        if (appStartPage != AppStartPage.None)
                        {
                            // Show the main UI or the specified UI of already running instance
                            Dalrotia.PrivacyPal.UI.Common.Utilities.SwitchToRunningInstance(appStartPage, false);
                        }
                    }
                }
                else
                {
                    Log.Info(LogModule.UI, "There is already another instance running", false);
                    // Inform the user that the instance is running by another user
                    if (!UI.Common.Utilities.IsRunningInstanceByCurrentUser())
                    {
                        GlobalFunctions.MessageBox(Localization.StartupShutdownInstanceByAnotherUser, Localization.WindowTitle,
                                                   MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        Dalrotia.PrivacyPal.UI.Common.Utilities.SwitchToRunningInstance(AppStartPage.None, false); // Show the main UI of already running instance
                    }
                }

                // Ends the process at once with exit code 2, so no container, module or window is
                // created for a second instance.
                Environment.Exit(2);
            }

            Log.Info(LogModule.Startup, "OnStartup adjusting thread pool size", false);
            UpdateThreadPoolSize();

            Log.Info(LogModule.Startup, "OnStartup init container", false);
            // init container and modules
            m_appContainer = new UnityContainer();

            // Needed to allow the Exception module to capture exceptions
            // before even loading its modules
            InitExceptionModule();

            Log.Info(LogModule.Startup, "OnStartup load modules", false);

            IExceptionService exceptionService = m_appContainer.Resolve<IExceptionService>();
            exceptionService.RegisterExceptionsUntilSignalled();

            var moduleLoader = new ModuleLoader();
            moduleLoader.LoadModules(m_appContainer);
            
            // We write the session file after module loading just to be aligned with 
            // Product Updater session data
            GlobalFunctions.WriteSessionFile();

            Log.Info(LogModule.UI, "ShowDialog", false);
            // The cast requires the "MainWindow" registration to be a MainWindow, because the
            // WindowMessage event is needed.
            var mainWindow = (MainWindow)m_appContainer.Resolve<Window>("MainWindow");
            
            mainWindow.WindowMessage += OnWindowMessage;
            mainWindow.Title = Localization.DalrotiaPrivacyOptimizer;

            Log.Info(LogModule.UI, "OnStartup done, showing dialog...", false);
            // ShowDialog blocks, so OnStartup does not return until the main window closes.
            mainWindow.ShowDialog();
            Log.Info(LogModule.UI, "ShowDialog done", false);
        }

        /// <summary>
        /// Every message is forwarded through Messenger, including ones the switch ignores. The
        /// WParam and LParam values are cast to Int32 and then to UInt32, so -1 arrives as
        /// 4294967295.
        /// </summary>
        void OnWindowMessage(object sender, WindowMessageEventArgs e)
        {
            Log.Info(LogModule.Main, "called OnWindowMessage with message " + e.Msg, false);
            switch (e.Msg)
            {
                case WM_QUERYENDSESSION:
                    // Ends the application with exit code 0 when Windows asks whether the session
                    // may end.
                    Current.Shutdown(0);
                    break;
                case WM_USER_STARTAPP:
                    // Resolves "MainWindow" again instead of keeping the instance from OnStartup,
                    // so it acts on whatever the container returns for that name.
                    Window window = m_appContainer.Resolve<Window>("MainWindow");

                    window.WindowState = WindowState.Normal; // Restores the window if it is minimized
                    window.Activate();
                    break;
                case WM_COPYDATA:
                    break;
            }

            // we need to propagate message due to the window replacement of the license wizard
            Messenger.Default.Send(new WindowMessage
            {
                Message = e.Msg,
                WParam = (UInt32)(Int32)e.WParam,
                LParam = (UInt32)(Int32)e.LParam
            });
        }

        /// <summary>
        /// A failure while releasing the guard is only logged, so base.OnExit still runs.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Log.Info(LogModule.OptimizationMain, "OnExit", false);

            try
            {
                _singleInstance.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.OptimizationMain, "OnExit exception: " + ex.Message);
            }

            base.OnExit(e);
        }
        
        private void UpdateThreadPoolSize()
        {
            // Example: a minimum of 8 worker threads becomes 28. The completion-port minimum is
            // passed back unchanged.
            int minW=0, minC=0;
            ThreadPool.GetMinThreads(out minW, out minC);
            Log.Info(LogModule.Common, "UpdateMinThreadPoolSize: " + minW + " -> " + (minW+20), false);
            ThreadPool.SetMinThreads(minW+20, minC);
        }

        #region IDisposable Members

        /// <summary>
        /// The guard is also released in OnExit, so after a normal exit it can be disposed twice.
        /// </summary>
        public void Dispose()
        {
            if (m_appContainer != null)
                m_appContainer.Dispose();
            
            if (_singleInstance != null)
                _singleInstance.Dispose();
        }

        #endregion

        private void InitExceptionModule()
        {
            // Registers the module under its full type name with a container-controlled
            // (singleton) lifetime and resolves that same name. The container therefore keeps the
            // instance that is initialized.
            IModule exceptionModule =
                m_appContainer.RegisterType<IModule, Infrastructure.Exception.Module>(
                    typeof(Infrastructure.Exception.Module).FullName,
                    new ContainerControlledLifetimeManager()).Resolve<IModule>(
                        typeof(Infrastructure.Exception.Module).FullName);
         
            exceptionModule.Initialize();
        }

        /// <summary>
        /// Index 0 is the process path and is skipped. For the pair "-lang en", the next argument
        /// is used. For "-lang:en", Substring(6) drops one separator and yields "en". A lone
        /// "-lang" at the end changes nothing.
        /// </summary>
        private void SetLanguageFromCmdLineArgs()
        {
            string[] args = Environment.GetCommandLineArgs();

            // we start reading arguments after the own process path first argument
            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.StartsWith("-lang"))
                {
                    //Example: -lang en
                    if (arg.Length > "-lang".Length)
                        Language.SetOnetimeLanguage(arg.Substring(("-lang".Length + 1)));
                    else if (i + 1 < args.Length)
                        Language.SetOnetimeLanguage(args[i + 1]);
                    // Only the first -lang argument is used.
                    break;
                }
            }
        }
    }
}
