/*
 * Contract for the store of process and system state: ProcInfo records looked up by pid or by
 * saved name, parent and child pid trees, the foreground pid, system and optimization snapshots,
 * running pids sorted by private RAM, registry flag lists, and saving to a file or a crash-restore
 * path.
 */
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;


namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker
{
    public interface IKnowledgeBase
    {
        string CrashRestoreKnowledgeBasePath { get; }

        ProcInfo GetProcInfo(int pid);
        ProcInfo GetSavedProcInfo(string name);

        void AddProcInfo(ProcInfo pInfo);

        void RemoveProcInfo(int pid, int pPid);
        SysInfo GetSysInfo();

        int[] GetRunningPids();

        List<int> GetPidAndChildren(int pid);

        int CurrentForegroundPid { get; set; }
        OptInfo GetOptInfo();

        List<KeyValuePair<int, ProcInfo>> GetRunningPidsSortedByPrivateRam();

        void SaveDBToFile();

        Dictionary<Flags, List<string>> GetRegistryFlagsLists();

        void LogProcessTree();


        void RemoveCrashRestoreInfo(int pid);

        IEnumerable<ProcInfo> EnumProcInfos();
    }
}
