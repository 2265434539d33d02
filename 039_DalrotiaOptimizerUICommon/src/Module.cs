// The UI.Common module the application loads (ModuleLoader), declared nowhere in the first commit:
// it gives the container the UI thread's dispatcher, which the view models and helpers resolve.
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Infrastructure.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
    public class Module : UnityModule
    {
        public override void Initialize()
        {
            Log.Info(LogModule.UIInfrastructure, "UI.Common Initialize");
            // Initialize runs on the UI thread (App.OnStartup), so this is the UI dispatcher.
            Container.RegisterInstance(Dispatcher.CurrentDispatcher);
        }
    }
}
