// Stand-in for the client of the native Dalrotia Optimizer host service (pipe "DalrotiaOptimizerHost"),
// a Windows host part: it reaches no host here, so Connect fails and nothing is started.
namespace Dalrotia.Optimizer.Common.Tools.OptimizerHostClient
{
    public class OptimizerHostCommandsClient
    {
        public bool Connect() => false;

        public void Disconnect() { }

        public bool StartProcess(string procId, string path, string arguments, int sessionId) => false;

        public bool StartParentProcess(string procId, string path, string arguments, int sessionId) => false;
    }
}
