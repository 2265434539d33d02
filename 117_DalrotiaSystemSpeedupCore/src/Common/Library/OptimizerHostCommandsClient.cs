// Stand-in for the client of the native Dalrotia Optimizer host service (pipe "DalrotiaOptimizerHost"),
// a Windows host part: it reaches no host here, so Connect fails and nothing is started.
using System;

namespace Dalrotia.Optimizer.Common.Tools.OptimizerHostClient
{
    public enum TaskSchedule { Once, Logon, OnSystemStart, Minutely, Hourly, Daily }

    public class OptimizerHostCommandsClient
    {
        public bool Connect() => false;

        public void Disconnect() { }

        public string CreateUniqueProcId(string name) => name + "-" + Guid.NewGuid().ToString("N");

        public bool StartProcess(string procId, string path, string arguments, int sessionId) => false;

        public bool StartParentProcess(string procId, string path, string arguments, int sessionId) => false;

        public bool AddTask(string taskId, string executable, string arguments, TaskSchedule schedule, DateTime firstStart, bool catchUp, bool userSession) => false;
    }
}
