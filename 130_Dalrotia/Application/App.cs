// The GameBooster UI program's start (the first commit has none), after the sibling products' apps (PrivacyPal
// 056, SystemSpeedup 077): one Unity container with the host's database and services (the view models take them in
// this process), the exception module, the app's own dialog services and the view-model module; then the views and
// the main window over MainWindowViewModel.
using System;
using System.Windows;
using System.Windows.Threading;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Infrastructure.Exception;
using Dalrotia.GameBooster.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.Application
{
    public static class ModuleLoader
    {
        /// <summary>The host's database and services (the view models take them in this process), the dialog and file dialog services and the view models.</summary>
        public static IUnityContainer CreateContainer(string databaseName = null)
        {
            var container = Core.Host.Program.CreateContainer(databaseName);
            container.RegisterInstance(Dispatcher.CurrentDispatcher);
            container.RegisterType<IDialogService, DialogService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IOpenFileDialog, OpenFileDialogService>();
            container.RegisterType<IFolderBrowserDialog, FolderBrowserDialogService>();
            container.Resolve<ViewModels.Module>().Initialize();
            return container;
        }

        /// <summary>What needs WPF itself: the exception module with its dialog and the message box (its contract names WPF's MessageBoxOptions).</summary>
        public static void LoadWindowsModules(IUnityContainer container)
        {
            container.Resolve<Infrastructure.Exception.Module>().Initialize();
            container.RegisterType<IMessageBox, MessageBoxService>(new ContainerControlledLifetimeManager());
        }
    }

    public class App : System.Windows.Application
    {
        private IUnityContainer _container;

        [STAThread]
        public static int Main()
        {
            Log.Init();
            GlobalFunctions.SetEnglishCulture();
            return new App().Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _container = ModuleLoader.CreateContainer();
            ModuleLoader.LoadWindowsModules(_container);
            DispatcherUnhandledException += (sender, args) =>
            {
                _container.Resolve<IExceptionService>().HandleException(args.Exception);
                args.Handled = true;
            };
            _container.Resolve<ILicenseServiceHost>().StartPeriodicalValidation();
            _container.Resolve<IMixpanelService>().SendAppOpenedEvent();
            ViewsModule.Register(_container);
            var window = (Window)_container.Resolve<IShow>("MainWindow");
            window.Closed += (sender, args) => Shutdown(0);
            window.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _container?.Dispose();
            base.OnExit(e);
        }
    }
}
