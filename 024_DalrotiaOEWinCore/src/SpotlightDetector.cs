/*
 * Reports activity by looking up a named Windows service through an injectable controller wrapper.
 */
using System.ComponentModel.Composition;
using System.ServiceProcess;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(ISpotlightDetector))]
    public class SpotlightDetector : ISpotlightDetector
    {
        private readonly IServiceController serviceControllerWrapper;
        
        [ImportingConstructor]
        public SpotlightDetector(IServiceController serviceController)
        {
            serviceControllerWrapper = serviceController;
        }
        
        public bool IsActive()
        {
            using (var controller = serviceControllerWrapper.GetServiceController("DalrotiaSecurity"))
            {
                // A null controller makes the comparison false, so a missing service reads as
                // inactive. Any status other than Running, such as StartPending, also reads as
                // inactive.
                return controller?.Status == ServiceControllerStatus.Running;
            }
        }
    }
}
