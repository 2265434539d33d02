/*
 * Wraps a native defragmentation library. DefragDll starts a run for one volume through
 * MyDefragNative, passes the library its stage, progress and log callbacks, and raises OnFinished
 * when the native call returns. Statistics are read on demand: a DefragStatistics member is turned
 * into a token of the form !Name!, and the library fills a shared 512-character buffer with the
 * answer. Every statistics read goes through Context.Lock, a single static lock, so reads from any
 * thread or instance run one at a time. Start marks the object busy before handing the run off,
 * and only Stop or Dispose clears that flag and tells the library to stop.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.Optimizer.Common.Tools;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;


namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
#pragma warning disable 1591
    /// <summary>
    /// Each member's name, wrapped in exclamation marks as its trailing comment shows, is the token
    /// GetStatistics sends to the native library. The name is sent, not the numeric value, so
    /// renaming a member changes the query; values run consecutively from 0 to 225.
    /// </summary>
    public enum DefragStatistics
    {
        MyDefragVersion = 0, // !MyDefragVersion!
        WindowsVersion = 1, // !WindowsVersion!
        Commandline = 2, // !Commandline!
        ExecutableDirectory = 3, // !ExecutableDirectory!
        WorkingDirectory = 4, // !WorkingDirectory!
        ScriptDirectory = 5, // !ScriptDirectory!
        InstallDirectory = 6, // !InstallDirectory!
        ProcessID = 7, // !ProcessID!
        ScriptTitle = 8, // !ScriptTitle!
        ScriptDescription = 9, // !ScriptDescription!
        Date = 10, // !Date!
        Time = 11, // !Time!
        RunTime = 12, // !RunTime!
        MountPoint = 13, // !MountPoint!
        VolumeName = 14, // !VolumeName!
        VolumeType = 15, // !VolumeType!
        VolumeSize = 16, // !VolumeSize!
        VolumeSizeG = 17, // !VolumeSizeG!
        VolumeFree = 18, // !VolumeFree!
        VolumeFreeG = 19, // !VolumeFreeG!
        VolumeFreeP = 20, // !VolumeFreeP!
        VolumeUsed = 21, // !VolumeUsed!
        VolumeUsedG = 22, // !VolumeUsedG!
        VolumeUsedP = 23, // !VolumeUsedP!
        MftSize = 24, // !MftSize!
        BytesPerCluster = 25, // !BytesPerCluster!
        AverageBeginEndDistance = 26, // !AverageBeginEndDistance!
        AverageBeginEndDistanceP = 27, // !AverageBeginEndDistanceP!
        FILES000N = 28, // !FILES000N!
        FILES000P = 29, // !FILES000P!
        FILES010N = 30, // !FILES010N!
        FILES010P = 31, // !FILES010P!
        FILES020N = 32, // !FILES020N!
        FILES020P = 33, // !FILES020P!
        FILES100N = 34, // !FILES100N!
        FILES100P = 35, // !FILES100P!
        FILES110N = 36, // !FILES110N!
        FILES110P = 37, // !FILES110P!
        FILES120N = 38, // !FILES120N!
        FILES120P = 39, // !FILES120P!
        FILES200N = 40, // !FILES200N!
        FILES200P = 41, // !FILES200P!
        FILES210N = 42, // !FILES210N!
        FILES210P = 43, // !FILES210P!
        FILES220N = 44, // !FILES220N!
        FILES220P = 45, // !FILES220P!
        FILES002N = 46, // !FILES002N!
        FILES002G = 47, // !FILES002G!
        FILES002P = 48, // !FILES002P!
        FILES012N = 49, // !FILES012N!
        FILES012G = 50, // !FILES012G!
        FILES012P = 51, // !FILES012P!
        FILES022N = 52, // !FILES022N!
        FILES022G = 53, // !FILES022G!
        FILES022P = 54, // !FILES022P!
        FILES102N = 55, // !FILES102N!
        FILES102G = 56, // !FILES102G!
        FILES102P = 57, // !FILES102P!
        FILES112N = 58, // !FILES112N!
        FILES112G = 59, // !FILES112G!
        FILES112P = 60, // !FILES112P!
        FILES122N = 61, // !FILES122N!
        FILES122G = 62, // !FILES122G!
        FILES122P = 63, // !FILES122P!
        FILES202N = 64, // !FILES202N!
        FILES202G = 65, // !FILES202G!
        FILES202P = 66, // !FILES202P!
        FILES212N = 67, // !FILES212N!
        FILES212G = 68, // !FILES212G!
        FILES212P = 69, // !FILES212P!
        FILES222N = 70, // !FILES222N!
        FILES222G = 71, // !FILES222G!
        FILES222P = 72, // !FILES222P!
        FILES001N = 73, // !FILES001N!
        FILES001G = 74, // !FILES001G!
        FILES001P = 75, // !FILES001P!
        FILES011N = 76, // !FILES011N!
        FILES011G = 77, // !FILES011G!
        FILES011P = 78, // !FILES011P!
        FILES021N = 79, // !FILES021N!
        FILES021G = 80, // !FILES021G!
        FILES021P = 81, // !FILES021P!
        FILES101N = 82, // !FILES101N!
        FILES101G = 83, // !FILES101G!
        FILES101P = 84, // !FILES101P!
        FILES111N = 85, // !FILES111N!
        FILES111G = 86, // !FILES111G!
        FILES111P = 87, // !FILES111P!
        FILES121N = 88, // !FILES121N!
        FILES121G = 89, // !FILES121G!
        FILES121P = 90, // !FILES121P!
        FILES201N = 91, // !FILES201N!
        FILES201G = 92, // !FILES201G!
        FILES201P = 93, // !FILES201P!
        FILES211N = 94, // !FILES211N!
        FILES211G = 95, // !FILES211G!
        FILES211P = 96, // !FILES211P!
        FILES221N = 97, // !FILES221N!
        FILES221G = 98, // !FILES221G!
        FILES221P = 99, // !FILES221P!
        ZoneNumber = 100, // !ZoneNumber!
        ZoneCount = 101, // !ZoneCount!
        ProgressPercentage = 102, // !ProgressPercentage!
        ZoneCursor = 103, // !ZoneCursor!
        ZoneEnd = 104, // !ZoneEnd!
        ZoneSize = 105, // !ZoneSize!
        MaxNextZoneBegin = 106, // !MaxNextZoneBegin!
        ZONE000N = 107, // !ZONE000N!
        ZONE000P = 108, // !ZONE000P!
        ZONE010N = 109, // !ZONE010N!
        ZONE010P = 110, // !ZONE010P!
        ZONE020N = 111, // !ZONE020N!
        ZONE020P = 112, // !ZONE020P!
        ZONE100N = 113, // !ZONE100N!
        ZONE100P = 114, // !ZONE100P!
        ZONE110N = 115, // !ZONE110N!
        ZONE110P = 116, // !ZONE110P!
        ZONE120N = 117, // !ZONE120N!
        ZONE120P = 118, // !ZONE120P!
        ZONE200N = 119, // !ZONE200N!
        ZONE200P = 120, // !ZONE200P!
        ZONE210N = 121, // !ZONE210N!
        ZONE210P = 122, // !ZONE210P!
        ZONE220N = 123, // !ZONE220N!
        ZONE220P = 124, // !ZONE220P!
        ZONE002N = 125, // !ZONE002N!
        ZONE002G = 126, // !ZONE002G!
        ZONE002P = 127, // !ZONE002P!
        ZONE012N = 128, // !ZONE012N!
        ZONE012G = 129, // !ZONE012G!
        ZONE012P = 130, // !ZONE012P!
        ZONE022N = 131, // !ZONE022N!
        ZONE022G = 132, // !ZONE022G!
        ZONE022P = 133, // !ZONE022P!
        ZONE102N = 134, // !ZONE102N!
        ZONE102G = 135, // !ZONE102G!
        ZONE102P = 136, // !ZONE102P!
        ZONE112N = 137, // !ZONE112N!
        ZONE112G = 138, // !ZONE112G!
        ZONE112P = 139, // !ZONE112P!
        ZONE122N = 140, // !ZONE122N!
        ZONE122G = 141, // !ZONE122G!
        ZONE122P = 142, // !ZONE122P!
        ZONE202N = 143, // !ZONE202N!
        ZONE202G = 144, // !ZONE202G!
        ZONE202P = 145, // !ZONE202P!
        ZONE212N = 146, // !ZONE212N!
        ZONE212G = 147, // !ZONE212G!
        ZONE212P = 148, // !ZONE212P!
        ZONE222N = 149, // !ZONE222N!
        ZONE222G = 150, // !ZONE222G!
        ZONE222P = 151, // !ZONE222P!
        ZONE001N = 152, // !ZONE001N!
        ZONE001G = 153, // !ZONE001G!
        ZONE001P = 154, // !ZONE001P!
        ZONE011N = 155, // !ZONE011N!
        ZONE011G = 156, // !ZONE011G!
        ZONE011P = 157, // !ZONE011P!
        ZONE021N = 158, // !ZONE021N!
        ZONE021G = 159, // !ZONE021G!
        ZONE021P = 160, // !ZONE021P!
        ZONE101N = 161, // !ZONE101N!
        ZONE101G = 162, // !ZONE101G!
        ZONE101P = 163, // !ZONE101P!
        ZONE111N = 164, // !ZONE111N!
        ZONE111G = 165, // !ZONE111G!
        ZONE111P = 166, // !ZONE111P!
        ZONE121N = 167, // !ZONE121N!
        ZONE121G = 168, // !ZONE121G!
        ZONE121P = 169, // !ZONE121P!
        ZONE201N = 170, // !ZONE201N!
        ZONE201G = 171, // !ZONE201G!
        ZONE201P = 172, // !ZONE201P!
        ZONE211N = 173, // !ZONE211N!
        ZONE211G = 174, // !ZONE211G!
        ZONE211P = 175, // !ZONE211P!
        ZONE221N = 176, // !ZONE221N!
        ZONE221G = 177, // !ZONE221G!
        ZONE221P = 178, // !ZONE221P!
        GAP01N = 179, // !GAP01N!
        GAP01P = 180, // !GAP01P!
        GAP02N = 181, // !GAP02N!
        GAP02P = 182, // !GAP02P!
        GAP00N = 183, // !GAP00N!
        GAP00P = 184, // !GAP00P!
        GAP11N = 185, // !GAP11N!
        GAP11G = 186, // !GAP11G!
        GAP11P = 187, // !GAP11P!
        GAP12N = 188, // !GAP12N!
        GAP12G = 189, // !GAP12G!
        GAP12P = 190, // !GAP12P!
        GAP10N = 191, // !GAP10N!
        GAP10G = 192, // !GAP10G!
        GAP10P = 193, // !GAP10P!
        GAP13N = 194, // !GAP13N!
        GAP13G = 195, // !GAP13G!
        GAP13P = 196, // !GAP13P!
        GAP14N = 197, // !GAP14N!
        GAP14G = 198, // !GAP14G!
        GAP14P = 199, // !GAP14P!
        GAP15N = 200, // !GAP15N!
        GAP15G = 201, // !GAP15G!
        GAP15P = 202, // !GAP15P!
        UnmovablesList = 203, // !UnmovablesList!
        UnmovablesTotalFragments = 204, // !UnmovablesTotalFragments!
        UnmovablesTotalBytes = 205, // !UnmovablesTotalBytes!
        UnmovablesTotalClusters = 206, // !UnmovablesTotalClusters!
        FragmentedList = 207, // !FragmentedList!
        FragmentedTotalFragments = 208, // !FragmentedTotalFragments!
        FragmentedTotalBytes = 209, // !FragmentedTotalBytes!
        FragmentedTotalClusters = 210, // !FragmentedTotalClusters!
        LargestItemsList = 211, // !LargestItemsList!
        LargestItemsTotalFragments = 212, // !LargestItemsTotalFragments!
        LargestItemsTotalBytes = 213, // !LargestItemsTotalBytes!
        LargestItemsTotalClusters = 214, // !LargestItemsTotalClusters!
        BadClusterList = 215, // !BadClusterList!
        MemoryHeapBytes = 216, // !MemoryHeapBytes!
        MemoryHeapItems = 217, // !MemoryHeapItems!
        MemoryVolumes = 218, // !MemoryVolumes!
        MemoryItems = 219, // !MemoryItems!
        MemoryFileNames = 220, // !MemoryFileNames!
        MemoryFullPaths = 221, // !MemoryFullPaths!
        MemoryExtends = 222, // !MemoryExtends!
        MemoryContext = 223, // !MemoryContext!
        FragmentsMax = 224, // !FragmentsMax!
        FragmentsTotal = 225, // !FragmentsTotal!
    }

    /// <summary>
    /// Managed front for one defragmentation run. Events must be subscribed before Start, because
    /// the delegates they hold when the run task begins are what the native library receives.
    /// </summary>
    public class DefragDll : IDefragDll, IDisposable
    {
        /// <summary>
        /// Set by Start and cleared only by Stop, so IsBusy keeps reporting true after the native
        /// run returns until Stop or Dispose is called.
        /// </summary>
        bool _started;

        /// <summary>
        /// Log callback kept in a field so the delegate handed to native code stays reachable for
        /// as long as this object lives. It forwards each message to the Info log.
        /// </summary>
        private OnLogHandler lh;

        public event OnProgressHandler OnProgress;

        public event OnNextStageHandler OnNextStage;

        public event Action OnFinished;

        public event Action OnReleased;

        /// <summary>
        /// Output buffer reused by every GetStatistics call. Its Capacity is passed as the native
        /// output length, and it is only touched inside Context.Lock.
        /// </summary>
        private StringBuilder _currentStatisticValue = new StringBuilder(512);

        public DefragDll()
        {
            lh = new OnLogHandler(OnLog);
        }

        public bool IsBusy()
        {
            return _started;
        }

        /// <summary>
        /// Returns the library's text for one statistic, or an empty string when the native call
        /// throws, because the buffer is cleared before the call and nothing else writes to it.
        /// Example: DefragStatistics.VolumeSize becomes the input "!VolumeSize!", and the answer is
        /// read back from the buffer.
        /// </summary>
        public string GetStatistics(DefragStatistics stat)
        {
            Log.Spam(LogModule.ServicesContainerDefrag, "GetStatistics ---" + Thread.CurrentThread.ManagedThreadId + "--- ");
            string result = string.Empty;
            Context.Lock(() =>
            {
                // GetEnumName yields null for a value outside the enum, which makes the token
                // "!!".
                var name = typeof (DefragStatistics).GetEnumName(stat);
                try
                {
                    _currentStatisticValue.Clear();
                    var input = "!" + name + "!";
                    
                    try
                    {
                        // The StringBuilder is marshalled as a writable wide-character buffer, so
                        // the library writes its answer in place, bounded by the capacity passed
                        // alongside it.
                        MyDefragNative.GetStatistics(input, _currentStatisticValue, (uint)(_currentStatisticValue.Capacity));
                    }
                    catch (Exception ex) { Log.Error(LogModule.ServicesContainerDefrag, "Defrag GetStatistics exception: " + ex.Message); }
                    Log.Spam(LogModule.ServicesContainerDefrag, name + ":\t " + _currentStatisticValue.ToString());
                }
                catch (Exception ex) { Log.Spam(LogModule.ServicesContainerDefrag, name + ": ------- " + ex.Message); }
                result = _currentStatisticValue.ToString();
            });

            // The value was copied from the buffer while the lock was still held.
            return result;
        }

        void OnLog(string message)
        {
            Log.Info(LogModule.ServicesContainerDefrag, message);
        }

        /// <summary>
        /// Returns false while a run is marked busy. Otherwise it sets the flag first, so a second
        /// caller is turned away at once, hands the native Start to TaskFactory.Start and returns
        /// true. The volume defaults to 'C' and is sent as a UTF-16 character.
        /// </summary>
        public bool Start(char volume = 'C', DefragmenterMode mode = DefragmenterMode.ModeDefaultManual, int dbgLevel = 1)
        {
            if (!IsBusy())
            {
                Log.Spam(LogModule.ServicesContainerDefrag, "Start dll");
                _started = true;
                TaskFactory.Start(
                    "DefragStart",
                    () =>
                    {
                        // OnNextStage and OnProgress are read here, when the task runs, and the
                        // delegates they hold at that moment go to the library. The native return
                        // value is not inspected, and OnFinished fires once the call returns
                        // whether or not the run succeeded.
                        MyDefragNative.Start(volume, mode, dbgLevel, OnNextStage, OnProgress, lh);
                        if (OnFinished != null) OnFinished();
                    });

                return true;
            }
            else return false;
        }

        /// <summary>
        /// Calls native Stop whether or not a run was started, clears the busy flag, then raises
        /// OnReleased. The native Stop result is ignored.
        /// </summary>
        public void Stop()
        {
            Log.Spam(LogModule.ServicesContainerDefrag, "Stopping dll");
            MyDefragNative.Stop();
            _started = false;
            if (null != OnReleased) OnReleased();

            Log.Spam(LogModule.ServicesContainerDefrag, "Stopped dll");
        }

        /// <summary>
        /// Disposal is the same as Stop, so disposing an idle object still calls into the native
        /// library and raises OnReleased.
        /// </summary>
        public void Dispose()
        {
            Log.Spam(LogModule.ServicesContainerDefrag, "Dispose dll");
            Stop();
        }
    }

    /// <summary>
    /// Process-wide gate for native statistics access. All its members are static, so every
    /// DefragDll instance shares the same lock.
    /// </summary>
    internal class Context
    {
        protected static object _accessLock = "";

        public static IntPtr Value = IntPtr.Zero;

        /// <summary>
        /// Runs the action while holding the static lock. Monitor locks are re-entrant, so the
        /// action may call Lock again on the same thread without deadlock. Any exception from the
        /// action propagates after the lock is released.
        /// </summary>
        public static void Lock(Action task)
        {
            lock (_accessLock)
            {
                var v = Value;
                task();
            }
        }
    }

    /// <summary>
    /// P/Invoke declarations for the defragmentation library, using the cdecl convention and
    /// Unicode strings and characters.
    /// </summary>
    internal class MyDefragNative
    {
        /// <summary>
        /// Receives the three callbacks as function pointers, so the delegates passed in must stay
        /// reachable for as long as the library may still call them.
        /// </summary>
        [DllImport("Dalrotia.SystemSpeedup.Core.Defrag.dll", SetLastError = false, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Start(char volume, DefragmenterMode mode, int debugLevel,
            OnNextStageHandler stageCB, OnProgressHandler progressCB, OnLogHandler logCB);

        [DllImport("Dalrotia.SystemSpeedup.Core.Defrag.dll", SetLastError = false, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Stop();

        /// <summary>
        /// OutputLength is the capacity of the Output buffer in characters, as GetStatistics passes
        /// it.
        /// </summary>
        [DllImport("Dalrotia.SystemSpeedup.Core.Defrag.dll", SetLastError = false, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetStatistics([MarshalAs(UnmanagedType.LPWStr)]string Input, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder Output, uint OutputLength);

        public enum StageType
        {
            Start = 0,
            MoveDownFill = 1,
            FastFill = 2,
            ForcedFill = 3,
            DefragmentFull = 4,
            DefragmentFast = 5,
            MoveToEndOfDisk = 6,
            MoveUpToZone = 7,
            LoadListOfUnmovableFiles = 8,
            ScanForContiguousFragments = 9,
            AnalyzeVolume = 10,
            ImportListFromFile = 11,
            DoSortedPlacement = 12,
            ImportListFromProgramHints = 13,
            AnalyzeNtfsVolume2 = 14,
            End = 15
        };
    }
#pragma warning restore 1591
}
