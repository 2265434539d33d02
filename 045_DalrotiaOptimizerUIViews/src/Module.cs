// The UI.Views module the application loads (ModuleLoader), declared nowhere in the first commit.
// Pages are shown by name (ProxyViewModel.SetActivePage resolves object by the page's name), so every view
// is registered under its class name; the main window is made once and handed out under its interfaces.
using System.Linq;
using System.Windows;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Infrastructure.Common;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views
{
    public class Module : UnityModule
    {
        public override void Initialize()
        {
            Log.Info(LogModule.UIInfrastructure, "UI.Views Initialize");
            Container.RegisterType<IMessageBox, MessageBoxService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDialogService, DialogService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IOpenFileDialog, OpenFileDialogService>();
            Container.RegisterType<IFolderBrowserDialog, FolderBrowserDialogService>();

            foreach (var t in typeof(Module).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(FrameworkElement).IsAssignableFrom(t) && t != typeof(MainWindow)))
            {
                if (!Container.IsRegistered<object>(t.Name))
                    Container.RegisterType(typeof(object), t, t.Name, typeof(Window).IsAssignableFrom(t) ? (LifetimeManager)new TransientLifetimeManager() : new ContainerControlledLifetimeManager());
            }

            // The disk tools open the shredder and the defragmenter under these names (ShredderCommand, StorageViewModel).
            Container.RegisterType(typeof(object), typeof(Shredder), "FileShredderMain", new ContainerControlledLifetimeManager());
            Container.RegisterType(typeof(object), typeof(DefragmenterMain), "Defragmenter", new ContainerControlledLifetimeManager());

            var mainWindow = Container.Resolve<MainWindow>();
            Container.RegisterInstance<Window>("MainWindow", mainWindow);
            Container.RegisterInstance<IShow>("MainWindow", mainWindow);
            Container.RegisterInstance<INewFeatureOverlay>("MainWindow", mainWindow);
            Container.RegisterInstance<IAdsManager>("MainWindow", mainWindow);
        }
    }
}
