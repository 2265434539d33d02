using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;


namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker
{
    /// <summary>
    /// Serializable for the knowledge base file; the native handle is not serialized and must be
    /// reattached after loading.
    /// </summary>
    [Serializable]
    public class ProcInfo : IDisposable
    {
        //members
        [NonSerialized]
        private NativeProcess _nativeProcess;

        //properties
        public List<int> ChildPids { get; set; } = new List<int>();
        public string ProcessName { get; set; }
        public int ProcessId { get; set; }
        public int? ParentProcessId { get; set; }
        public bool IsRunning => _nativeProcess?.IsRunning ?? false;

        /// <summary>
        /// Opens the native process once; later calls keep the existing handle.
        /// </summary>
        public void AttachToNativeProcess()
        {
            if (_nativeProcess != null) return;
            _nativeProcess = new NativeProcess((uint) ProcessId);
        }

        /// <summary>
        /// Keeps a name that is already set, such as one loaded from a saved file; needs a prior
        /// attach.
        /// </summary>
        public void LoadNativeProcessInfo()
        {
            if(String.IsNullOrWhiteSpace(ProcessName))
            ProcessName = _nativeProcess.Name;
        }

        /// <summary>
        /// Current and default values come from the same snapshot, so the defaults record the state
        /// at attach time and can be restored later.
        /// </summary>
        public void LoadNativeProcessPriorities()
        {
            // load current values
            PriorityClass itSprocessPriorityCurrent = _nativeProcess.Priority;
            IntPtr itSprocessAffinityCurrent = _nativeProcess.AffinityMask;
            ProcessIoPriority itSprocessIoPriorityCurrent = _nativeProcess.GetIoPriority();

            ProcessPriorityCurrent = itSprocessPriorityCurrent;
            ProcessorAffinityCurrent = itSprocessAffinityCurrent;
            ProcessIoPriorityCurrent = itSprocessIoPriorityCurrent;

            ProcessPriorityDefault = itSprocessPriorityCurrent;
            ProcessorAffinityDefault = itSprocessAffinityCurrent;
            ProcessIoPriorityDefault = itSprocessIoPriorityCurrent;
        }

        public float CpuUsageCurrent { get; set; }
        public double RamWorkingSetMB { get; set; }   // in mega bytes
        public double RamPrivateWorkingSetMB { get; set; }
        public double RamShareableWorkingSetMB { get; set; }
        public double RamSharedWorkingSetMB { get; set; }
        public double? RamWorkingSetStartMB { get; set; }
        public DateTime RamTimestamp { get; set; }

        /// <summary>
        /// The disk usage in Mb/s
        /// </summary>
        public double DiskUsageCurrent { get; set; }



        public PriorityClass ProcessPriorityDefault { get; set; }
        public PriorityClass ProcessPriorityCurrent { get; private set; }

        public ProcessIoPriority ProcessIoPriorityDefault { get; set; }
        public ProcessIoPriority ProcessIoPriorityCurrent { get; private set; }

        public IntPtr ProcessorAffinityDefault { get; set; }
        public IntPtr ProcessorAffinityCurrent { get; private set; }

        public DateTime LastTimeForeground { get; set; }
        public Flags Flags { get; set; }


        /// <summary>
        /// Get all the information about the ram usage this process is using
        /// </summary>
        public bool UpdateProcessMemoryInformation()
        {
            // Excluded processes are never measured, and their memory values stay as they were.
            if (HasFlag(Utilities.Flags.Exclude))
                return false;

            if (!IsRunning) return false;

            MemInfo mi = _nativeProcess.GetProcessMemoryInformation();
            // For example, 52428800 bytes / 1048576 = 50.0 MB.
            RamWorkingSetMB = mi.wsTotal / 1048576.0;//(1024.0 * 1024.0) = 1048576.0
            RamPrivateWorkingSetMB = mi.wsPrivate / 1048576.0;//(1024.0 * 1024.0) = 1048576.0
            RamShareableWorkingSetMB = mi.wsShareable / 1048576.0;//(1024.0 * 1024.0) = 1048576.0
            RamSharedWorkingSetMB = mi.wsShared / 1048576.0;//(1024.0 * 1024.0) = 1048576.0

            // Local time of this sample, used to tell how recent the RAM figures are.
            RamTimestamp = DateTime.Now;

            return true;
        }

        /// <summary>
        /// sets the io priority from enum ProcessIoPriority
        /// </summary>
        public bool SetIoPriority(ProcessIoPriority newPriority)
        {
            // Skips the native call when the value is unchanged or the process is gone; the cached
            // value is updated only after the native call returns.
            if (newPriority == ProcessIoPriorityCurrent || !IsRunning) return false;
            _nativeProcess.SetIoPriority(newPriority);
            ProcessIoPriorityCurrent = newPriority;
            return true;
        }

        public bool SetProcessorAffinity(IntPtr newAffinity)
        {
            // The same rule applies as for I/O priority: no call when the value is unchanged or
            // the process is not running.
            if (newAffinity == ProcessorAffinityCurrent || !IsRunning) return false;
            _nativeProcess.SetAffinityMask(newAffinity);
            ProcessorAffinityCurrent = newAffinity;
            return true;
        }

        public bool SetPriorityClass(PriorityClass newPriority)
        {
            // Writes the cached priority only after the native call returns, so a throwing call
            // leaves it unchanged.
            if (newPriority == ProcessPriorityCurrent || !IsRunning) return false;
            _nativeProcess.SetPriorityClass(newPriority);
            ProcessPriorityCurrent = newPriority;
            return true;
        }

        /// <summary>
        /// Needs a prior attach; this method does not check IsRunning.
        /// </summary>
        public void EmptyWorkingSet()
        {
            NativeMethods.EmptyWorkingSet(_nativeProcess.Handle);
        }

        /// <summary>
        /// add a new flag to the optimizer's behavior
        /// </summary>
        /// <returns>true if the flag bit was newly set, false if the flag was already set</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool AddFlag(Flags flag)
        {
            if (HasFlag(flag)) return false;
            Flags |= flag;
            return true;
        }

        /// <summary>
        /// test whether the given flag is active
        /// </summary>
        /// <returns>true if the flag bit is set</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool HasFlag(Flags flag)
        {
            return ((Flags & flag) != 0);
        }

        /// <summary>
        /// Delete an active flag.
        /// </summary>
        /// <returns>
        /// true if the flag is set, false if the flag was no set
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool RemoveFlag(Flags flag)
        {
            if (!HasFlag(flag)) return false;

            // Explicit cast required because compiler doesn't recognize that ~ of what is declared
            // to be Flags may produce an int with out-of-range value.
            Flags = (Flags)((int)Flags & ~(int)flag);
            return true;
        }

        public void AddChildPid(int childPid)
        {
            // The list itself is the lock object, so all child pid edits go through these two
            // methods.
            lock (ChildPids)
            {
                if (!ChildPids.Contains(childPid))
                    ChildPids.Add(childPid);
            }
        }

        public void RemoveChildPid(int childPid)
        {
            lock (ChildPids)
            {
                if (ChildPids.Contains(childPid))
                    ChildPids.Remove(childPid);
            }
        }

        /// <summary>
        /// Does nothing when no native process was ever attached.
        /// </summary>
        public void Dispose()
        {
            _nativeProcess?.Dispose();
        }
    }
}
