// Types the host files use and no first-commit SystemSpeedup file declares, written from their callers
// (the Optimizer host, 030, holds the earlier forms of several of them).
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Called with the lifetime manager whose instance is being released.
    /// </summary>
    public delegate void ReleaseHandler(SessionControlledLifetimeManager manager);

    /// <summary>Holds the services whose lifetime follows the client sessions.</summary>
    public interface IServiceLifetimeSession
    {
        void OpenSession();
        void CloseSession();
        void Register(LifetimeManager manager);
        void CleanUp();
        /// <summary>
        /// Asks whether a session-bound registration exists for type TT.
        /// </summary>
        bool IsRegistered<TT>();
    }

    public interface IExceptionReportService
    {
        void NewReport(string identifier, string details);
    }

    /// <summary>Speedup.dll's licence object (ILicense2) as the licence backend serves it.</summary>
    public interface ILicenseBackend
    {
        bool Available();
        string Code();
        string Email();
        string Serial();
        SpeedupInterface.License2Product Product();
        long Expiration();
        string LastError();
        string LastReferer();
        /// <summary>
        /// Activate, Remove, Update and Validate return an int code, while the text of the last
        /// failure comes from LastError.
        /// </summary>
        int Activate(string email, string code);
        int Remove();
        int Update(string serial);
        int Validate();
    }

    /// <summary>The two ATA S.M.A.R.T. tables read per disk: attribute values and thresholds.</summary>
    public enum SmartDataType { CurrentSmartAttributes, ATAPISmartData }

    /// <summary>ATA S.M.A.R.T. attribute ids (the first byte of each attribute record).</summary>
    public enum SmartIndicatorType : byte
    {
        /// <summary>
        /// The member values are the raw ids. A byte that has no member here, for example 6, still
        /// casts to this type but has no name.
        /// </summary>
        Unknown = 0, RawReadErrorRate = 1, ThroughputPerformance = 2, SpinUpTime = 3, StartStopCount = 4,
        ReallocatedSectorsCount = 5, SeekErrorRate = 7, PowerOnHours = 9, SpinRetryCount = 10, PowerCycleCount = 12,
        ReportedUncorrectableErrors = 187, CommandTimeout = 188, AirflowTemperature = 190, LoadCycleCount = 193,
        Temperature = 194, ReallocationEventCount = 196, CurrentPendingSectorCount = 197, UncorrectableSectorCount = 198,
        UltraDmaCrcErrorCount = 199
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    /// <summary>
    /// Acp and LicenseActivate are aliases with the same values as Immediate and ShortDelay, so a
    /// switch or ToString cannot tell them apart.
    /// </summary>
    public enum TaskDelayItem { Immediate, ShortDelay, MediumDelay, LongDelay, Somewhen, OneDay, Acp = Immediate, LicenseActivate = ShortDelay }

    public enum ExclusionSource { Internal, User }

    public enum ExclusionListAction { Load, Unload }

}

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities.QuickScan
{
    public interface IQuickScan
    {
        void Start();
        void Cancel();
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    /// <summary>
    /// IsSsd and IsHdd are separate flags, not one value, so a caller has to check both.
    /// </summary>
    public class DiskOptimizerDriveInfo
    {
        public string Name { get; set; }
        public string Serial { get; set; }
        public string Firmware { get; set; }
        public string InterfaceType { get; set; }
        public long TotalSpace { get; set; }
        public int Index { get; set; }
        public string DeviceId { get; set; }
        public string PnpDeviceId { get; set; }
        public string DriveLetter { get; set; }
        public long FreeSpace { get; set; }
        public bool IsSystemDrive { get; set; }
        public bool IsSsd { get; set; }
        public bool IsHdd { get; set; }
        public DiskOptimizerDriveInfoHealth Health { get; set; }
        public bool IsAhci { get; set; }
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Startup
{
    /// <summary>
    /// MsconfigStartup reads only EntityType, Name, IsWow64 and UserName from these items.
    /// </summary>
    public class MsconfigItemInfo
    {
        public MscEntityType EntityType;
        public string Name;
        public string Command;
        public uint RegRootKey;
        public bool IsWow64;
        public string BackupFile;
        public string Path;
        public string UserName;
    }

    /// <summary>
    /// Enables and disables startup entries the way msconfig / Task Manager do: links and Run values through the
    /// StartupApproved records (first byte 2 enabled, 3 disabled), services through their Start value, with the
    /// former start type kept under MSConfig\services.
    /// </summary>
    public class MsconfigStartup
    {
        /// <summary>
        /// The trailing backslash lets ApprovedKey append the subkey name directly.
        /// </summary>
        private const string Approved = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";
        /// <summary>
        /// Holds one DWORD per disabled service, named after the service and storing its former
        /// Start value; the presence of that value is what marks the service as disabled.
        /// </summary>
        private const string ServicesBackup = @"SOFTWARE\Microsoft\Shared Tools\MSConfig\services";
        private readonly bool _isWin8OrHigher;

        public MsconfigStartup(bool isWin8OrHigher) { _isWin8OrHigher = isWin8OrHigher; }

        public int SessionId { get; set; }

        /// <summary>
        /// An empty or null name selects the machine hive. Any other name selects the current
        /// user's hive, so the name decides only which hive is used, not which user.
        /// </summary>
        private static RegistryKey Root(string userName) => string.IsNullOrEmpty(userName) ? Registry.LocalMachine : Registry.CurrentUser;

        /// <summary>
        /// Link maps to StartupFolder whatever the wow64 flag is; other types map to Run32 when
        /// wow64 is set and to Run otherwise.
        /// </summary>
        private static string ApprovedKey(MscEntityType type, bool wow64) =>
            Approved + (type == MscEntityType.Link ? "StartupFolder" : wow64 ? "Run32" : "Run");

        public void EnableEntry(MsconfigItemInfo item) => Set(item, true);

        public void DisableEntry(MsconfigItemInfo item) => Set(item, false);

        private static void Set(MsconfigItemInfo item, bool enabled)
        {
            if (item.EntityType == MscEntityType.Service)
            {
                // The service key is opened for writing and the backup key is created if absent;
                // both are disposed at the end of the block.
                using (var service = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + item.Name, true))
                using (var backup = Registry.LocalMachine.CreateSubKey(ServicesBackup))
                {
                    // An unknown service changes nothing, although the backup key has already been
                    // created by then.
                    if (service == null) return;
                    // Enabling restores the saved Start value, or 2 if none was saved, and then
                    // removes the backup without throwing when it is missing. Disabling first
                    // saves the current Start value (2 if absent) and then writes 4.
                    if (enabled) { service.SetValue("Start", backup.GetValue(item.Name, 2), RegistryValueKind.DWord); backup.DeleteValue(item.Name, false); }
                    else { backup.SetValue(item.Name, service.GetValue("Start", 2), RegistryValueKind.DWord); service.SetValue("Start", 4, RegistryValueKind.DWord); }
                }
                return;
            }
            // CreateSubKey makes the StartupApproved key if it does not exist, so the first
            // disable on a clean machine still works.
            using (var key = Root(item.UserName).CreateSubKey(ApprovedKey(item.EntityType, item.IsWow64)))
            {
                // The 12-byte record: byte 0 holds the state. When disabling, bytes 4 to 11 take
                // the current time as an 8-byte FILETIME; when enabling, they stay zero.
                var value = new byte[12];
                value[0] = (byte)(enabled ? 2 : 3);
                if (!enabled) BitConverter.GetBytes(DateTime.Now.ToFileTime()).CopyTo(value, 4);
                key.SetValue(item.Name, value, RegistryValueKind.Binary);
            }
        }

        /// <summary>
        /// A service counts as disabled when it has a backup value. Other entries count as disabled
        /// when their record starts with 3. A missing key or value counts as enabled.
        /// </summary>
        public bool IsEntryDisabled(MsconfigItemInfo item)
        {
            if (item.EntityType == MscEntityType.Service)
                using (var backup = Registry.LocalMachine.OpenSubKey(ServicesBackup))
                    return backup?.GetValue(item.Name) != null;
            using (var key = Root(item.UserName).OpenSubKey(ApprovedKey(item.EntityType, item.IsWow64)))
                return key?.GetValue(item.Name) is byte[] value && value.Length > 0 && value[0] == 3;
        }

        /// <summary>The entries of one kind that msconfig holds disabled, for the machine or the given user.</summary>
        public IEnumerable<MsconfigItemInfo> GetDisabledItemsList(MscEntityType type, string userName)
        {
            var result = new List<MsconfigItemInfo>();
            // Startup-folder links have no 32-bit variant, so they take one pass; Run entries take
            // two passes, one for Run and one for Run32.
            foreach (var wow64 in type == MscEntityType.Link ? new[] { false } : new[] { false, true })
                using (var key = Root(userName).OpenSubKey(ApprovedKey(type, wow64)))
                {
                    // A missing key just contributes nothing, so the result can be empty without
                    // an error.
                    if (key == null) continue;
                    foreach (var name in key.GetValueNames())
                        if (key.GetValue(name) is byte[] value && value.Length > 0 && value[0] == 3)
                            result.Add(new MsconfigItemInfo { EntityType = type, Name = name, IsWow64 = wow64, UserName = userName });
                }
            return result;
        }
    }
}
