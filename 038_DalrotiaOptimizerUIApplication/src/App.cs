/*
 * Starts the WPF client. The constructor sets up logging and an unhandled-exception hook. For
 * license-push command lines it launches a license check through a host client and exits before
 * any UI exists. OnStartup then chooses the render mode and culture, checks assembly signatures,
 * impersonates the current user and enforces a single instance, exiting with its own code at each
 * failed check. Only after those checks does it build the Unity container, initialize the
 * exception module ahead of the other modules, and show the main window modally. When the window
 * closes it clears the update flag and shuts the client services module down.
 */
#region Using Declarations

using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Exception;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Common.AsyncMessageDialog;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.Views;
using Dalrotia.Optimizer.UI.ViewModels;
using System.Windows.Interop;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Dalrotia.Optimizer.Core.Client.Services;

#endregion

namespace Dalrotia.Optimizer.UI.Application
{
    public partial class App : System.Windows.Application, IApplication
    {
        /// <summary>
        /// Created only in OnStartup, so it is null before then; the dispatcher exception handler
        /// checks for that.
        /// </summary>
        private UnityContainer _mAppContainer;
        /// <summary>
        /// Created in the constructor and disposed in OnExit; its IsFirst tells OnStartup whether
        /// another instance is already running.
        /// </summary>
        private readonly SingleInstance _singleInstance;

        /// <summary>
        /// Returns true only if every listed assembly passes. Because &amp;&amp; stops at the first
        /// failure, later files are not checked and the user sees a single error box. The verifier
        /// is disposed when the check ends.
        /// </summary>
        private bool VerifyAssemblies()
        {
            using (AssemblyLoadVerifier verifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain))
            {
                bool result =
                    verifier.VerifyAssembly("Dalrotia.Optimizer.UI.Application.exe", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.UI.Common.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.UI.HelpOverlay.exe", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.UI.Resources.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.UI.Styles.Standard.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.UI.ViewModels.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.UI.Views.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Core.Client.Services.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Infrastructure.Common.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Infrastructure.Communication.Pipes.dll", true) &&
                    verifier.VerifyAssembly("Dalrotia.Optimizer.Infrastructure.Presentation.ViewModel.dll", true);

                // On failure the error is logged and shown here; the caller then exits.
                if (result == false)
                {
                    Log.Error(LogModule.Application, "File signature verification failed");
                    GlobalFunctions.MessageBox(
                        Localization.StartupShutdownFileVerificationError,
                        Localization.QuaneTo,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }

                return result;             
            }
        }

        /// <summary>
        /// Raises the pool's minimum worker threads to 20 above the current value and keeps the
        /// completion-port minimum unchanged. For example, a minimum of 4 becomes 24.
        /// </summary>
        private void UpdateThreadPoolSize()
        {
            int minThreads, completionThreads;
            System.Threading.ThreadPool.GetMinThreads(out minThreads, out completionThreads);

            Log.Info(LogModule.ProductUI, "UpdateMinThreadPoolSize: " + minThreads + " -> " + (minThreads + 20));
            System.Threading.ThreadPool.SetMinThreads(minThreads + 20, completionThreads);
        }

        /// <summary>
        /// Reads General/Updated from the settings service, with "0" as the default, and writes "0"
        /// back only when it was "1". Any failure, such as the service being unreachable, is logged
        /// and swallowed so shutdown continues.
        /// </summary>
        private void RemoveUpdateFlag()
        {
            Log.Info(LogModule.Application, "Removing update flag");
            try
            {
                ISettingsServiceClient serviceProxy = _mAppContainer.Resolve<ISettingsServiceClient>();
                string updatedFlag = serviceProxy.GetValue(new SettingsGetArgs
                {
                    Section = "General",
                    Key = "Updated",
                    Default = "0"
                }).Value;
                if (updatedFlag == "1")
                {
                    serviceProxy.SetValue(new SettingsSetArgs
                    {
                        Section = "General",
                        Key = "Updated",
                        Value = "0"
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Application, "Cannot remove update flag: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the host client to start the maintenance executable that sits beside this assembly,
        /// passing -validatelicense; if Connect returns false, nothing is started. Errors are
        /// logged rather than thrown because the constructor exits right after.
        /// </summary>
        private void ValidateLicense()
        {
            try
            {
                Log.Info(LogModule.Application, "License push - validating license");
                Dalrotia.Optimizer.Common.Tools.OptimizerHostClient.OptimizerHostCommandsClient client =
                    new Dalrotia.Optimizer.Common.Tools.OptimizerHostClient.OptimizerHostCommandsClient();
                if (client.Connect())
                {
                    string maintenanceExePath =
                        System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                            "Dalrotia.Optimizer.Maintenance.exe");
                    client.StartProcess("OptimizerLicensePush", maintenanceExePath, "-validatelicense", 0);
                    client.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Application, "Cannot validate license: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the application
        /// </summary>
        public App()
        {
            Log.Init("Optimizer", "Optimizer", true);
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            // license push
            string[] parameters = Environment.GetCommandLineArgs();
            // Matching is by case-insensitive substring via ToLower. The first form needs at least
            // two arguments, one containing "email" and one containing "otc". The second needs any
            // argument containing "validatelicense". Element 0 of GetCommandLineArgs is the
            // program path, so it is searched as well.
            if (
                // from email
                (parameters.Length >= 2 &&
                parameters.FirstOrDefault(arg => arg.ToLower().Contains("email")) != null &&
                parameters.FirstOrDefault(arg => arg.ToLower().Contains("otc")) != null) ||
                // by credentials from Antivirus
                (parameters.Length >= 1 && parameters.FirstOrDefault(arg => arg.ToLower().Contains("validatelicense")) != null)
                )
            {
                // The process exits with code 0 here, so a license-push run never creates the
                // single-instance object or any UI.
                ValidateLicense();
                Environment.Exit(0);
            }            
            
            // Created only after the license-push check, so that path never takes it.
            _singleInstance = new SingleInstance("Dalrotia.Optimizer.UI.Application", true);
        }

        /// <summary>
        /// Every unhandled dispatcher exception is logged as fatal. It is marked handled, keeping
        /// the app running, only when the container exists, IExceptionService is registered and the
        /// exception is non-null; otherwise WPF's default handling proceeds.
        /// </summary>
        private void App_DispatcherUnhandledException(object _, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Fatal(LogModule.ProductUI, "App_DispatcherUnhandledException: " + e.Exception.Message + "\n" + e.Exception.StackTrace);
            if (_mAppContainer != null)
            {
                if (_mAppContainer.IsRegistered<IExceptionService>())
                {
                    if (e.Exception != null)
                    {
                        _mAppContainer.Resolve<IExceptionService>().HandleException(e.Exception, silent: true);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Startup event of the Application control.
        /// </summary>
        /// <param name="e">The <see cref="StartupEventArgs"/> instance containing the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            Log.Info(LogModule.ProductUI, "OnStartup...");
            base.OnStartup(e);

            // The render mode is set here, before the container and main window are created.
            if (Utilities.IsHardwareAccelerationDisabled())
            {
                Log.Info(LogModule.ProductUIMisc, "Forcing software rendering for UI");
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }
            // The culture is set before the checks below, which can show localized message boxes.
            TaskFactory.CultureCode = Common.Language.GetSelectedLanguage().CultureCode;
            GlobalFunctions.SetCulture(TaskFactory.CultureCode);

            // A failed signature check exits with code 0; the later exits use 3 for impersonation
            // failure and 2 for a second instance.
            if (!VerifyAssemblies())
            {
                Environment.Exit(0);
            }

            //security first
            if (!ProcessLauncher.ImpersonateSelfToCurrentUser())
            {
                Log.Error(LogModule.ProductUIMisc, "Cannot run under local system account");
                Environment.Exit(3);
            }

            //already running check
            if (!_singleInstance.IsFirst)
            {
                // A single argument is converted by ParamToAppStartPage, and the running instance
                // is asked to switch to that page.
                if (e.Args.Length == 1)  //called by another instance, e.g. Antivirus
                {
                    AppStartPage appStartPage = e.Args[0].ParamToAppStartPage();
                    Utilities.SwitchToRunningInstance(appStartPage, false);
                }
                else //user probably double clicked
                {
                    Log.Info(LogModule.ProductUI, "There is already another instance running");

                    // If the running instance belongs to another user, this user only gets a
                    // message; otherwise the running instance is brought forward with no start
                    // page.
                    if (!Utilities.IsRunningInstanceByCurrentUser())
                    {
                        GlobalFunctions.MessageBox(
                            Localization.StartupShutdownInstanceByAnotherUser,
                            Localization.QuaneTo,
                            MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);

                    }
                    else
                    {
                        Utilities.SwitchToRunningInstance(AppStartPage.AppStartPage_None, false);
                    }
                }
                // Every second-instance path ends here with exit code 2, before the container is
                // built.
                Environment.Exit(2);
            }
            
            Log.Info(LogModule.Application, "OnStartup adjusting thread pool size");
            //the default thread pool size for the least powerful machines need to be increased
            UpdateThreadPoolSize();
            Log.Info(LogModule.Application, "OnStartup init container");
            // Create the Unity container for ProductUI
            _mAppContainer = new UnityContainer();

            // Register an application instance.
            _mAppContainer.RegisterInstance<IApplication>(this);

            // Register the exception module
            _mAppContainer.RegisterType<IModule, Infrastructure.Exception.Module>(typeof(Infrastructure.Exception.Module).FullName, new ContainerControlledLifetimeManager());
            // Registered as a container-controlled singleton under its full type name and
            // initialized before ModuleLoader runs, so whatever it registers is in place while the
            // other modules load.
            _mAppContainer.Resolve<IModule>(typeof(Infrastructure.Exception.Module).FullName).Initialize();

            // Load the modules
            Log.Info(LogModule.Application, "OnStartup load modules");
            // ModuleLoader initializes the view-model module first and then the view module.
            ModuleLoader moduleLoader = new ModuleLoader();
            moduleLoader.LoadModules(_mAppContainer);

            Log.Info(LogModule.ProductUI, "InitDialog");

            // The "MainWindow" registration comes from the loaded modules, and the cast requires
            // it to be the MainWindow type.
            MainWindow window = (MainWindow)(_mAppContainer.Resolve<System.Windows.Window>("MainWindow"));
            window.Title = Localization.QuaneTo;
            // Subscribed before the window is shown, so messages during the modal loop reach
            // OnWindowMessage.
            window.WindowMessage += OnWindowMessage;
            // The shell's first show: its button bar and first page (the dashboard).
            ((Infrastructure.Presentation.IViewModelEvents)window.DataContext).OnShowView();

            Log.Info(LogModule.ProductUI, "OnStartup done, showing dialog...");
            // ShowDialog blocks until the window closes; the code below is the shutdown sequence.
            window.ShowDialog();

            Log.Info(LogModule.ProductUI, "ShowDialog done, shutting down...");
            // Runs before the client services module is shut down because it still resolves the
            // settings client from the container.
            RemoveUpdateFlag();
            
            // clean up the service proxy on exit
            ((_mAppContainer.Resolve<IModule>(typeof(Dalrotia.Optimizer.Core.Client.Services.Module).FullName)) as IClientServicesModule).ShutDown();

            Log.Info(LogModule.ProductUI, "Shutdown done");
        }

        /// <summary>
        /// Message 17 shuts the application down with code 0, and WM_USER + 1 restores and
        /// activates the main window. Every message, whether handled here or not, is then broadcast
        /// through the messenger.
        /// </summary>
        private void OnWindowMessage(object sender, WindowMessageEventArgs e)
        {
            Log.Info(LogModule.EventsDispatching, "called OnWindowMessage with message " + e.Msg);

            switch (e.Msg)
            {
                case 17:
                    System.Windows.Application.Current.Shutdown(0);
                    break;
                case Win32Api.WM_USER + 1:
                    Window mainWindow = _mAppContainer.Resolve<System.Windows.Window>("MainWindow");
                    mainWindow.WindowState = WindowState.Normal;
                    mainWindow.Activate();
                    break;
                default:
                    break;
            }

            // WParam and LParam are narrowed to int and then reinterpreted as uint; an LParam of
            // -1 becomes 4294967295.
            Messenger.Default.Send<WindowMessage>(new WindowMessage() { Message = (int)e.Msg, WParam = (uint)(int)e.WParam, LParam = (uint)(int)e.LParam });
        }

        /// <summary>
        /// Called when the Application is exiting.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Log.Info(LogModule.ProductUIMisc, "OnExit");
            // A failure in Dispose is logged and swallowed, so base.OnExit still runs.
            try
            {
                _singleInstance.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.ProductUIMisc, "OnExit exception: " + ex.Message);
            }

            base.OnExit(e);
        }

        /// <summary>
        /// Explicit IApplication implementation that forwards to Application.Shutdown, so code
        /// holding IApplication from the container can close the app.
        /// </summary>
        void IApplication.Shutdown()
        {
            Shutdown();
        }
    }
}
