// The main app's start, missing from the first commit (077 holds only InfrastructureService and
// ExceptionRulesService): the shortest start the code implies, after the Optimizer's 038 app. The container gets the
// exception module, the app's own services and the modules (ModuleLoader); the shell is AppMainWindow showing
// MainWindowViewModel's active page.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Styles.Windows;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Localization = Dalrotia.SystemSpeedup.UI.Resources.Text.Localization;

namespace Dalrotia.SystemSpeedup.UI.Application
{
    public partial class App : System.Windows.Application
    {
        private UnityContainer _container;

        protected override void OnStartup(StartupEventArgs e)
        {
            Log.Info(LogModule.UI, "OnStartup...");
            base.OnStartup(e);
            TaskFactory.CultureCode = Language.GetSelectedLanguage().CultureCode;
            GlobalFunctions.SetCulture(TaskFactory.CultureCode);

            // Another copy is running: hand it the start page named on the command line and leave.
            var startPage = e.Args.Length == 1 ? ViewModels.MainWindowViewModel.StartPageOf(e.Args[0]) : AppStartPage.None;
            if (Utilities.IsRunningInstanceByCurrentUser() && Utilities.SwitchToRunningInstance(startPage))
            {
                Shutdown(2);
                return;
            }

            _container = new UnityContainer();
            _container.RegisterType<IModule, Infrastructure.Exception.Module>(typeof(Infrastructure.Exception.Module).FullName, new ContainerControlledLifetimeManager());
            _container.Resolve<IModule>(typeof(Infrastructure.Exception.Module).FullName).Initialize();
            _container.RegisterType<IExceptionRulesService, ExceptionRulesService>(new ContainerControlledLifetimeManager());
            _container.RegisterType<ISystemSpeedupInfrastructureService, InfrastructureService>(new ContainerControlledLifetimeManager());
            _container.RegisterInstance(Dispatcher);
            DispatcherUnhandledException += (sender, args) =>
            {
                _container.Resolve<IExceptionService>().HandleException(args.Exception, silent: true);
                args.Handled = true;
            };

            new ModuleLoader().LoadModules(_container);

            if (_container.Resolve<ISystemSpeedupInfrastructureService>().RunGlobalCheck() != GlobalCheckFailure.None)
                Log.Error(LogModule.UI, "The SpeedupService Windows service is not running");

            var shell = new AppMainWindow { Title = Localization.QuaneTo, DataContext = _container.Resolve<object>("MainWindowViewModel") };
            var content = new ContentControl();
            content.SetBinding(ContentControl.ContentProperty, new Binding("ActivePage"));
            shell.Content = content;
            _container.RegisterInstance<Window>("MainWindow", shell);
            // the page named on the command line is the first page (the overview without one)
            var main = (ViewModels.MainWindowViewModel)shell.DataContext;
            main.ShowStartPage(startPage);
            ((Infrastructure.Presentation.IViewModelEvents)shell.DataContext).OnShowView();
            // QuaneTo (100) takes a held ui.ssn for a running UI and then writes its command line to ui.inf
            var startWatcher = main.WatchStartFile(() => { shell.WindowState = WindowState.Normal; shell.Activate(); });
            using (new FileStream(Path.Combine(UserModeHelper.FullSessionDir, "ui.ssn"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                shell.ShowDialog();
            startWatcher.Stop();
            // clean up the service proxy on exit (as the Optimizer's 038 App does)
            ((Core.Client.Services.IClientServicesModule)_container.Resolve<IModule>(typeof(Core.Client.Services.Module).FullName)).ShutDown();
            Shutdown(0);
        }
    }
}
