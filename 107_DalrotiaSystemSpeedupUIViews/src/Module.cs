// The views' module, which the main app loads after the view models' (the first commit has none):
// every view is registered under its type name, as the view models and views resolve them.
using System.Windows;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public class Module : UnityModule
    {
        public override void Initialize()
        {
            Container.RegisterType<IMessageBox, MessageBoxService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDialogService, DialogService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISaveFileDialog, SaveFileDialogService>();
            Container.RegisterType<IInputBoxDialog, InputBoxDialogService>();
            Container.RegisterType<IOpenFileDialog, OpenFileDialogService>();
            Container.RegisterType<IFolderBrowserDialog, FolderBrowserDialogService>();
            Register<object, FrameworkElement>(true);
            // A window shows once: the popup DialogService opens is a new one each time.
            Container.RegisterType<object, HarmfullItemsConfirmationDialog>(nameof(HarmfullItemsConfirmationDialog));
            // The data shredders' views ask for their view models by the feature's name (FreeSpaceWiperChooseViewModel, …).
            var tools = typeof(ViewModels.ViewModels.Tools.DataShredderModel);
            foreach (var feature in new[] { "FreeSpace", "Partition" })
                foreach (var step in new[] { "Choose", "Progress", "Result" })
                    Container.RegisterType(typeof(object), tools.Assembly.GetType(tools.Namespace + "." + feature + "Shredder" + step + "ViewModel"), feature + "Wiper" + step + "ViewModel", new ContainerControlledLifetimeManager());
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>What the boot optimizer's popup window shows (080's BootOptimizerPopupManager picks it).</summary>
    public enum BootOptimizerPopupType { BootTime, BootTimeWindow, StartupGuard, StartupGuardWindow }
}
