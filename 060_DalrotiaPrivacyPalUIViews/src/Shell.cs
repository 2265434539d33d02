// The main window and the views module (missing from the first commit), written from their callers: App
// (056) resolves the "MainWindow" window and listens to its window messages; the view models resolve the pages,
// the message box and the file dialogs from the container by name.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Infrastructure.Common;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Views
{
    /// <summary>The main window: it shows the main view model's active page and hands on the window messages it receives.</summary>
    public class MainWindow : Window, IShow, IHasDataContext
    {
        public event EventHandler<WindowMessageEventArgs> WindowMessage;

        public MainWindow()
        {
            Width = 1000;
            Height = 660;
            var content = new AnimatedContentControl();
            content.SetBinding(ContentProperty, new Binding("ActivePage"));
            Content = content;
            Loaded += (s, e) => (DataContext as IViewModelEvents)?.OnShowView();
        }

        [Dependency]
        public IUnityContainer Container
        {
            set { DataContext = value.Resolve<object>("MainWindowViewModel"); }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            WindowMessage?.Invoke(this, new WindowMessageEventArgs(hwnd, msg, wParam, lParam));
            return IntPtr.Zero;
        }
    }

    public class Module : UnityModule
    {
        public override void Initialize()
        {
            Log.Info(LogModule.UI, "UI.Views Initialize");
            if (!Container.IsRegistered<Dispatcher>())
                Container.RegisterInstance(Dispatcher.CurrentDispatcher);
            Container.RegisterType<IMessageBox, MessageBoxService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IOpenFileDialog, OpenFileDialogService>();
            Container.RegisterType<IFolderBrowserDialog, FolderBrowserDialogService>();
            Container.RegisterType<ISaveFileDialog, SaveFileDialogService>();

            // Each page is registered as object under its class name ("Loading", "CleanDone", ...), one instance each.
            foreach (var t in typeof(Module).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsPublic
                         && typeof(FrameworkElement).IsAssignableFrom(t) && !typeof(Window).IsAssignableFrom(t)))
            {
                if (!Container.IsRegistered<object>(t.Name))
                    Container.RegisterType(typeof(object), t, t.Name, new ContainerControlledLifetimeManager());
            }

            var mainWindow = Container.Resolve<MainWindow>();
            Container.RegisterInstance<Window>("MainWindow", mainWindow);
            Container.RegisterInstance<IShow>("MainWindow", mainWindow);
        }
    }
}
