/*
 * After a successful uninstall, removes the connect client footprint; any other result does
 * nothing.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Common;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Services.Uninstallation
{
    [ExportEx(typeof(IPostUninstallAction))]
    public class FakeLauncherUninstallationAction : IPostUninstallAction
    {
        private readonly IConnectClientFootprint _connectClientFootprint;

        public FakeLauncherUninstallationAction(IConnectClientFootprint connectClientFootprint)
        {
            _connectClientFootprint = connectClientFootprint;
        }

        public void Execute(EngineOperationResult operationResult)
        {
            if (operationResult != EngineOperationResult.Success)
            {
                return;
            }
            
            _connectClientFootprint.Remove();
        }
    }
}
