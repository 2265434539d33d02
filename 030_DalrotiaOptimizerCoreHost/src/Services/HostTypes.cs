// Enums, delegates and interfaces the host files use and no first-commit file declares,
// written from their callers (member values where the callers imply them).
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public delegate void ReleaseHandler(SessionControlledLifetimeManager manager);

    /// <summary>Holds the services whose lifetime follows the client sessions.</summary>
    public interface IServiceLifetimeSession
    {
        void OpenSession();
        void CloseSession();
        void Register(LifetimeManager manager);
        void CleanUp();
        bool IsRegistered<TT>();
    }

    /// <summary>Safe skips items with a warning (the maintenance mode 1); Include/ExcludeWarnings name the same choice.</summary>
    public enum OnWatchScanMode { IncludeWarnings, Safe, ExcludeWarnings = Safe }

    public enum OnWatchStatisticsSource { Invalid, Scan, Clean }

    public interface IOnWatchBackend
    {
        List<string> ScanJunk(OnWatchScanMode mode, int sessionId, ref long totalFiles, ref long totalSize);
        bool CleanJunk(List<string> items);
    }

    public interface IPowerModeServiceChanger
    {
        void RestoreServiceStates(bool fullRestore = false);
        void ApplyProfile(PowerMode mode, bool permanent, string UILanguage);
    }

    /// <summary>ATA S.M.A.R.T. attribute ids; the reader maps each record's first byte onto them.</summary>
    public enum SmartIndicatorType : byte
    {
        Unknown = 0, RawReadErrorRate = 1, ThroughputPerformance = 2, SpinUpTime = 3, StartStopCount = 4,
        ReallocatedSectorsCount = 5, ReadChannelMargin = 6, SeekErrorRate = 7, SeekTimePerformance = 8,
        PowerOnHours = 9, SpinRetryCount = 10, RecalibrationRetries = 11, PowerCycleCount = 12, SoftReadErrorRate = 13,
        EndToEndError = 184, ReportedUncorrectableErrors = 187, CommandTimeout = 188, HighFlyWrites = 189,
        AirflowTemperature = 190, GSenseErrorRate = 191, PowerOffRetractCount = 192, LoadCycleCount = 193,
        Temperature = 194, HardwareEccRecovered = 195, ReallocationEventCount = 196, CurrentPendingSectorCount = 197,
        UncorrectableSectorCount = 198, UltraDmaCrcErrorCount = 199, MultiZoneErrorRate = 200, SoftReadErrorRate2 = 201,
        DataAddressMarkErrors = 202, RunOutCancel = 203, SoftEccCorrection = 204, ThermalAsperityRate = 205,
        FlyingHeight = 206, SpinHighCurrent = 207, SpinBuzz = 208, OfflineSeekPerformance = 209,
        VibrationDuringWrite = 211, ShockDuringWrite = 212, DiskShift = 220, GSenseErrorRate2 = 221, LoadedHours = 222,
        LoadUnloadRetryCount = 223, LoadFriction = 224, LoadUnloadCycleCount = 225, LoadInTime = 226,
        TorqueAmplificationCount = 227, PowerOffRetractCycle = 228, GmrHeadAmplitude = 230, LifeLeft = 231,
        EnduranceRemaining = 232, MediaWearoutIndicator = 233, TotalLbasWritten = 241, TotalLbasRead = 242,
        ReadErrorRetryRate = 250, FreeFallProtection = 254
    }
}

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    public enum CleanerLogKind { Success, Failure }

    /// <summary>TaskDelay's delay classes; the host's start takes the ACP connection after an immediate delay and the licence activation after a short one.</summary>
    public enum TaskDelayItem { Immediate, ShortDelay, MediumDelay, LongDelay, Somewhen, OneDay, BackgroundThreadSleep = Immediate, ServiceStart = ShortDelay }

    public enum ExclusionListAction { Load, Unload }

    /// <summary>The result pages ask for AllItems, the dispatcher handles the group change as Several: one member.</summary>
    public enum SelectionType { SingleItem, Several, AllItems = Several }

    public delegate void ChangeSingleItem(object arguments);

    public delegate void ChangeSeveralItems(object arguments, ref bool terminated);

    public delegate void OnProgressHandler(int progressPermille);

    public delegate void OnNextStageHandler(Dalrotia.Optimizer.Core.Common.Library.Defragmenter.StageType stage);

    /// <summary>Statistics the defrag engine fills in for "!Name!" (the enum member name is the variable name).</summary>
    public enum DefragStatistics
    {
        MyDefragVersion = 0, WindowsVersion = 1, Commandline = 2, ExecutableDirectory = 3, WorkingDirectory = 4,
        ScriptDirectory = 5, InstallDirectory = 6, ProcessID = 7, ScriptTitle = 8, ScriptDescription = 9, Date = 10,
        Time = 11, RunTime = 12, MountPoint = 13, VolumeName = 14, VolumeType = 15, VolumeSize = 16, VolumeSizeG = 17,
        VolumeFree = 18, VolumeFreeG = 19, VolumeFreeP = 20, VolumeUsed = 21, VolumeUsedG = 22, VolumeUsedP = 23,
        MftSize = 24, BytesPerCluster = 25, AverageBeginEndDistance = 26, AverageBeginEndDistanceP = 27,
        ZoneNumber = 100, ZoneCount = 101, ProgressPercentage = 102, ZoneCursor = 103, ZoneEnd = 104, ZoneSize = 105,
        MaxNextZoneBegin = 106
    }

    /// <summary>One defrag job on the native engine at a time.</summary>
    public interface IDefragDll
    {
        event OnProgressHandler OnProgress;
        event OnNextStageHandler OnNextStage;
        event Action OnFinished;
        event Action OnReleased;
        bool IsBusy();
        string GetStatistics(DefragStatistics stat);
        bool Start(string volume = "C:", DefragScripts.ScriptNames script = DefragScripts.ScriptNames.AnalyzeDisk, int dbgLevel = 0);
        void Stop();
    }
}

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities.QuickScan
{
    public interface IQuickScan
    {
        void Start();
        void Cancel();
    }
}

namespace Dalrotia.Optimizer.Core.Host.Domain.Business
{
    public enum ListAction { AddItem, DelItem, Update }
}

namespace Dalrotia.Optimizer.Core.Host.Services.Startup
{
    /// <summary>Registry is member zero and thus the default.</summary>
    public enum MscEntityType { Registry, Link, Service }
}
