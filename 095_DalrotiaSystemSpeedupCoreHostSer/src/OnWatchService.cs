/*
 * Runs scheduled background junk maintenance for a user session and later tells the user about it
 * through a popup. PerformMaintenance checks a registry switch and a stored last-run timestamp,
 * asks the backend to scan (and in some modes clean), and stores the found item count, byte size
 * and a source marker under the CleanerStatistics database section. ShowNotification reads those
 * stored values back and checks a separate last-shown timestamp against a per-user interval found
 * through several fallback lookups. It then launches the popup executable for the user's session
 * through the host's command pipe. ClearMaintenanceData and ResetNotification rewrite the same
 * stored values, so the next notification check sees empty data or an overdue timestamp.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Maintenance and notification are separate entry points that share state only through the
    /// values under "CleanerStatistics", so PerformMaintenance must have stored a source before
    /// ShowNotification has anything to show. Every public method catches all exceptions and only
    /// logs them, so callers never see a failure.
    /// </summary>
    public class OnWatchService : IOnWatchService
    {
        /// <summary>
        /// Machine-wide settings key, read for the enable switch, mode, periods, thresholds and
        /// result display; only the notification period is also looked up per user.
        /// </summary>
        private static readonly string SystemCareKey = Path.Combine(GlobalDefinitions.RegKey, "SystemCare");
        /// <summary>
        /// Per-user settings key, read only inside the impersonated call in
        /// GetOnWatchNotificationPeriodByImpersonation.
        /// </summary>
        private static readonly string SystemCareUserKey = Path.Combine(GlobalDefinitions.UserRegKey, "SystemCare");

        /// <summary>
        /// Filled by Unity property injection when the service is resolved from the container, so
        /// an instance created with new leaves these null; the container is used here only to look
        /// up the optional analytics service.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }
        /// <summary>
        /// Performs the actual junk scan and deletion; this class only decides when to call it and
        /// records what it reports.
        /// </summary>
        [Dependency]
        public IOnWatchBackend Backend { get; set; }
        /// <summary>
        /// Holds every timestamp and statistic this class keeps between calls.
        /// </summary>
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        public void PerformMaintenance(int sessionId)
        {
            try
            {
                // Both gates return before any statistics are written, so values stored by an
                // earlier run stay available for notification.
                if (!IsMaintenanceEnabled())
                {
                    Log.Info(LogModule.Cleaners, "OnWatch maintenance is disbled");
                    return;
                }
                // IsMaintenanceRequired also advances the stored last-run time when it returns
                // true, so the next interval counts from this check even if the scan below throws.
                if (!IsMaintenanceRequired())
                {
                    Log.Info(LogModule.Cleaners, "No OnWatch maintenance is currently required");
                    return;
                }

                var modeValue = GetMaintenanceMode();
                // Only mode 1 asks the backend for a Remove scan; modes 0 and 2 both scan in Scan
                // mode, and the switch below then decides whether the returned paths are cleaned.
                var mode = modeValue == 1 ? OnWatchScanMode.Remove : OnWatchScanMode.Scan;
                var itemsNumber = 0L;
                var itemsSize = 0L;
                // Only the scan's wall-clock duration is added to the lifetime counter; time spent
                // cleaning below is not measured.
                var startTime = DateTime.Now;
                // itemsNumber and itemsSize are filled by reference; the size is later divided by
                // 1024 twice for the threshold test.
                var cleanupPaths = Backend.ScanJunk(mode, sessionId, ref itemsNumber, ref itemsSize);
                UpdateLifeTimeSaved((DateTime.Now - startTime).Ticks);
                Log.Info(LogModule.Cleaners, string.Format("OnWatch maintenance for session {0} found {1}/{2} junk", sessionId, itemsNumber, itemsSize));
                // Below the threshold nothing is saved, so the previous run's stored statistics
                // remain unchanged.
                if (!IsMaintenanceMinLimitReached(itemsNumber, itemsSize))
                {
                    Log.Info(LogModule.Cleaners, "No OnWatch maintenance required for found junk (min limit not reached)");
                    return;
                }
                // Dispatches on the raw registry value, not the scan mode; any value other than 0,
                // 1 or 2 still scans and passes the threshold but saves nothing.
                switch (modeValue)
                {
                    case 0:
                        Log.Info(LogModule.Cleaners, "OnWatch maintenance show notification only");
                        // Stored with source Scan so ShowNotification can report junk that was
                        // found but left in place.
                        SaveStatistics(OnWatchStatisticsSource.Scan, itemsNumber, itemsSize);
                        break;

                    case 1:
                        Log.Info(LogModule.Cleaners, "OnWatch maintenance remove safe junk only");
                        // Statistics are stored only when the backend reports success; on failure
                        // the previously stored values are kept.
                        if (Backend.CleanJunk(cleanupPaths))
                        {
                            // With ShowCleanupResults set to 0 this stores source Invalid, which
                            // also zeroes the counts, so no cleanup popup follows.
                            SaveStatistics(GetCleanStatisticsSource(), itemsNumber, itemsSize);
                        }
                        break;

                    case 2:
                        Log.Info(LogModule.Cleaners, "OnWatch maintenance remove all junk");
                        if (Backend.CleanJunk(cleanupPaths))
                        {
                            SaveStatistics(GetCleanStatisticsSource(), itemsNumber, itemsSize);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Cleaners, "Cannot perform OnWatch maintenance: " + e.Message);
            }
        }
        /// <summary>
        /// Never scans; it only reports what PerformMaintenance last stored, subject to its own
        /// interval.
        /// </summary>
        public void ShowNotification(int sessionId)
        {
            try
            {
                if (!IsMaintenanceEnabled())
                {
                    Log.Info(LogModule.Cleaners, "OnWatch notification is disbled");
                    return;
                }
                // On first use IsNotificationRequired creates the last-shown timestamp as now,
                // which makes that first call return false.
                if (!IsNotificationRequired())
                {
                    Log.Info(LogModule.Cleaners, "No OnWatch notification is currently required");
                    return;
                }

                var source = OnWatchStatisticsSource.Invalid;
                var items = 0L;
                var size = 0L;
                // Returns false only when no source was ever stored; a stored Invalid source still
                // returns true and reaches the default branch.
                if (!GetNotificationData(ref source, ref items, ref size))
                {
                    Log.Warning(LogModule.Cleaners, "No OnWatch source in statistics");
                    return;
                }
                switch (source)
                {
                    case OnWatchStatisticsSource.Scan:
                        Log.Info(LogModule.Cleaners, "OnWatch valid scan data for notification");
                        // Scan results are not cleared after showing, so the same figures can
                        // appear again after the next interval unless another maintenance run
                        // overwrites them.
                        ShowNotificationPopup(sessionId, OnWatchStatisticsSource.Scan, items, size);
                        break;
                    case OnWatchStatisticsSource.Clean:
                        Log.Info(LogModule.Cleaners, "OnWatch valid clean data for notification");
                        ShowNotificationPopup(sessionId, OnWatchStatisticsSource.Clean, items, size);
                        SaveStatistics(OnWatchStatisticsSource.Invalid, 0, 0); // clear old clean data
                        break;
                    default:
                        Log.Info(LogModule.Cleaners, "OnWatch no data for notification");
                        break;
                }
                // The last-shown time is written after every branch, including when no popup was
                // launched because of an Invalid source, silent mode or session below 1, so the
                // interval restarts either way.
                Log.Info(LogModule.Cleaners, "OnWatch updating notification last shown");
                DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchNotificationTimestamp, TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now));
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Cleaners, "Cannot show OnWatch notification: " + e.Message);
            }
        }
        /// <summary>
        /// Stores source Invalid with zero counts, which ShowNotification then treats as having no
        /// data to show.
        /// </summary>
        public void ClearMaintenanceData()
        {
            try
            {
                Log.Info(LogModule.Cleaners, "Clearing OnWatch data");
                SaveStatistics(OnWatchStatisticsSource.Invalid, 0, 0);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Cleaners, "Cannot clear OnWatch data: " + e.Message);
            }
        }
        /// <summary>
        /// Makes the next notification check pass by storing the timestamp of DateTime.MinValue,
        /// unless a notification was shown within the last ten minutes.
        /// </summary>
        public void ResetNotification()
        {
            try
            {
                var timestamp = 0L;
                // Without a stored timestamp there is nothing to reset; IsNotificationRequired
                // creates one on its first call.
                if (!DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchNotificationTimestamp, out timestamp))
                {
                    Log.Info(LogModule.Cleaners, "OnWatch notification was never shown - nothing to do");
                    return;
                }
                var lastShown = TimestampHelper.UnixTimestampToDateTime(timestamp);
                // Example: a notification shown 5 minutes ago keeps its timestamp, one shown 15
                // minutes ago is reset.
                if ((DateTime.Now - lastShown).TotalMinutes < 10d)
                {
                    Log.Info(LogModule.Cleaners, "OnWatch notification was recently shown - skipping");
                    return;
                }
                Log.Info(LogModule.Cleaners, "Resetting OnWatch notification");
                // Storing the earliest possible time makes the elapsed span computed in
                // IsNotificationRequired as large as the timestamp conversion allows.
                DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchNotificationTimestamp, TimestampHelper.DateTimeToUnixTimestamp(DateTime.MinValue));
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Cleaners, "Cannot reset OnWatch notification: " + e.Message);
            }
        }

        //
        // Implementation
        //

        private bool IsMaintenanceEnabled()
        {
            // is Speedup maintenance enabled in profile
            return RegistryHelper.ReadInteger(SystemCareKey, "OnWatchEnabled", "1") > 0;
        }
        /// <summary>
        /// The default of 0 applies when the value is missing; per the log messages in
        /// PerformMaintenance, 0 only notifies, 1 removes safe junk and 2 removes all junk.
        /// </summary>
        private int GetMaintenanceMode()
        {
            // how much maintenance to perform
            return RegistryHelper.ReadInteger(SystemCareKey, "OnWatchMode", "0");
        }
        private OnWatchStatisticsSource GetCleanStatisticsSource()
        {
            // silent cleanup statistics
            var show = RegistryHelper.ReadInteger(SystemCareKey, "ShowCleanupResults", "1");
            // Invalid makes SaveStatistics zero the counts, so a silent cleanup leaves no popup
            // data behind.
            return (show == 0) ? OnWatchStatisticsSource.Invalid : OnWatchStatisticsSource.Clean;
        }
        /// <summary>
        /// On first use the last-run time is created as now, which makes that first call return
        /// false for any positive interval.
        /// </summary>
        private bool IsMaintenanceRequired()
        {
            // is Speedup maintenance required
            if (!DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceTimestamp, out long now))
            {
                Log.Info(LogModule.Cleaners, "OnWatch maintenance init last run");
                now = TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now);
                DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceTimestamp, now);
            }
            var lastRun = TimestampHelper.UnixTimestampToDateTime(now);
            Log.Info(LogModule.Cleaners, "OnWatch maintenance last run: " + lastRun.ToString());
            var interval = RegistryHelper.ReadInteger(SystemCareKey, "OnWatchPeriod", "24");
            // Convert.ToInt32("24") is simply 24: the default is used as hours, while any other
            // stored value is treated as seconds and cut to whole hours by integer division, e.g.
            // 7200 gives 2 and 1800 gives 0.
            if (interval != Convert.ToInt32("24"))
            {
                // reading hours, use seconds for debug
                interval = interval / 3600;
            }
            Log.Info(LogModule.Cleaners, "OnWatch maintenance interval: " + interval.ToString());

            // The comparison is strictly greater, so with interval 24 a run is due only after more
            // than 24 hours; an interval of 0 makes any positive elapsed time count.
            var toDo = (DateTime.Now - lastRun).TotalHours > interval;
            if (toDo)
            {
                Log.Info(LogModule.Cleaners, "OnWatch maintenance required, updating last run");
                // set here to block further polls from the same user until maintenance is over
                DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceTimestamp, TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now));
            }

            return toDo;
        }
        private bool IsMaintenanceMinLimitReached(long items, long size)
        {
            // found junk amount above lower limit
            var minSize = RegistryHelper.ReadInteger(SystemCareKey, "MinSizeOfJunk", "200");
            var minItems = RegistryHelper.ReadInteger(SystemCareKey, "MinNumberOfIssues", "50");
            // Either test alone is enough; the size is cut to mebibytes by integer division, e.g.
            // 30 items with 262144000 bytes gives 250 > 200 and passes, while 30 items with
            // 104857600 bytes gives 100 and fails.
            return items > minItems || (size / 1024 / 1024) > minSize;
        }
        /// <summary>
        /// Source, items and size are written as three separate values, and GetNotificationData
        /// reads them back under the same keys.
        /// </summary>
        private void SaveStatistics(OnWatchStatisticsSource source, long items, long size)
        {
            // backup statistics in case user interface is not running during maintenance
            if (source == OnWatchStatisticsSource.Invalid)
            {
                // Invalid always stores zero counts, whatever the caller passed, so clearing never
                // leaves figures behind.
                items = 0;
                size = 0;
            }
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceSource, (long)source);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceItems, items);
            DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceSize, size);
        }
        /// <summary>
        /// ticks are DateTime ticks of 100 nanoseconds, so a 3-second scan adds 30,000,000 to the
        /// running total stored under CustomerValue.
        /// </summary>
        private void UpdateLifeTimeSaved(long ticks)
        {
            var value = 0L;
            // The result of the read is not checked; the sum is built on whatever the read left in
            // value.
            DbAccessHelper.ReadLongValue(DatabaseService, "CustomerValue", CustomerValue.LifeTimeSaved.ToString(), out value);
            value += ticks;
            DbAccessHelper.WriteLongValue(DatabaseService, "CustomerValue", CustomerValue.LifeTimeSaved.ToString(), value);

            // The analytics event is sent only when an IMixpanelServiceHost is registered, and it
            // carries the new running total, not this scan's duration.
            if (Container.IsRegistered<IMixpanelServiceHost>())
            {
                Container.Resolve<IMixpanelServiceHost>().SendEvent(new MixpanelSendEventArgs
                {
                    Name = MixpanelEventName.SystemCare,
                    Keys = new List<MixpanelEventKey> { MixpanelEventKey.CleanupKind, MixpanelEventKey.Duration },
                    Values = new List<string> { "OnWatch lifetime saved", value.ToString() }
                });
            }
        }

        /// <summary>
        /// Only the source read decides the return value; the item and size reads are not checked.
        /// </summary>
        private bool GetNotificationData(ref OnWatchStatisticsSource source, ref long items, ref long size)
        {
            // get last maintenance statistics
            if (!DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceSource, out long value))
            {
                return false;
            }
            // The stored long is cast straight back to the enum, so a value matching no member
            // reaches the default branch in ShowNotification.
            source = (OnWatchStatisticsSource)value;
            DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceItems, out items);
            DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchMaintenanceSize, out size);
            return true;
        }
        private void ShowNotificationPopup(int sessionId, OnWatchStatisticsSource source, long items, long size)
        {
            // Session ids below 1 are skipped, which includes session 0, where services run
            // without a user desktop.
            if (sessionId < 1 || source == OnWatchStatisticsSource.Invalid)
            {
                return;
            }
            // Either the machine-wide SilentMode flag equal to 1 or active Spotlight messaging
            // suppresses the popup, though the caller still records it as shown.
            if (RegistryHelper.ReadInteger(Path.Combine(GlobalDefinitions.RegKey, "UserInterface"), "SilentMode", 0) == 1 ||
                Spotlight.IsMessagingEnabled())
            {
                Log.Info(LogModule.Cleaners, "Silent mode or Spotlight messaging is active - not showing popup");
                return;
            }
            // The popup is started by sending a request over the host's command pipe, with
            // sessionId passed along; if Connect fails, nothing is shown and nothing is logged.
            var pipe = new OptimizerHostCommandsClient();
            if (pipe.Connect())
            {
                // The popup executable is expected in the same folder as this assembly.
                var ui = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.SystemSpeedup.UI.Popup.exe");
                // The arguments are a clean flag, the item count and the size, e.g. a Clean source
                // with 120 items and 5242880 bytes gives "IssuesWindow 1 120 5242880".
                var arguments = $"{(source == OnWatchStatisticsSource.Clean ? 1 : 0)} {items} {size}";
                pipe.StartProcess(pipe.CreateUniqueProcId("SystemSpeedupPopupIssuesWindow"), ui, $"IssuesWindow {arguments}", sessionId);
                pipe.Disconnect();
            }
        }
        private bool IsNotificationRequired()
        {
            if (!DbAccessHelper.ReadLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchNotificationTimestamp, out long now))
            {
                Log.Info(LogModule.Cleaners, "OnWatch notification init last shown");
                now = TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now);
                DbAccessHelper.WriteLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.OnWatchNotificationTimestamp, now);
            }
            DateTime lastShown = TimestampHelper.UnixTimestampToDateTime(now);

            Log.Info(LogModule.Cleaners, "OnWatch notification last shown: " + lastShown.ToString());

            var defaultInterval = RegistryHelper.ReadInteger(SystemCareKey, "OnWatchNotificationDefaultPeriod", "4");

            Log.Spam(LogModule.Cleaners, "OnWatch notification interval default: " + defaultInterval.ToString());

            var interval = -1;

            // Lookups are tried in order, and each returns -1 when it finds nothing or throws; a
            // stored period of 0 or less also falls through to the next lookup, and the machine
            // default is used last.
            interval = GetOnWatchNotificationPeriodByImpersonation(defaultInterval);

            if (interval <= 0)
                interval = GetOnWatchNotificationPeriodByIdentity(defaultInterval);

            if (interval <= 0)
                interval = GetOnWatchNotificationPeriodByWMI(defaultInterval);

            if (interval <= 0)
                interval = GetOnWatchNotificationPeriodByWMI2(defaultInterval);

            if (interval <= 0)
                interval = defaultInterval;

            Log.Info(LogModule.Cleaners, $"OnWatch notification interval: {interval}");

            // This interval is used as hours with no seconds conversion, unlike the maintenance
            // period.
            return (DateTime.Now - lastShown).TotalHours > interval;
        }

        /// <summary>
        /// The per-user key is read inside Impersonate.RunImpersonated for the detected session;
        /// interval and updatedAsUser are set inside the lambda and checked after it returns.
        /// </summary>
        private int GetOnWatchNotificationPeriodByImpersonation(int defaultHours)
        {
            Log.Spam(LogModule.Cleaners, "Read OnWatch notification interval by impersonation");
            int interval = -1;
            try
            {
                var updatedAsUser = false;
                var session = (uint)GlobalFunctions.DetectCurrentUserSessionId();
                Impersonate.RunImpersonated(session, () =>
                {
                    // ValueExists tells a missing value apart from a stored one, so a missing
                    // value returns -1 instead of defaultHours.
                    if (RegistryHelper.ValueExists(SystemCareUserKey, "OnWatchNotificationPeriod"))
                    {
                        interval = RegistryHelper.ReadInteger(SystemCareUserKey, "OnWatchNotificationPeriod", defaultHours);
                        Log.Verbose(LogModule.Cleaners, $"OnWatch notification interval from session {session} (self {Process.GetCurrentProcess().SessionId}): {interval}");
                        updatedAsUser = true;
                    }
                });
                if (updatedAsUser)
                {
                    return interval;
                }
            }
            catch { }
            return -1;
        }

        private int GetOnWatchNotificationPeriodByIdentity(int defaultHours)
        {
            Log.Spam(LogModule.Cleaners, "Read OnWatch notification interval by identity");
            try
            {
                var session = (uint)GlobalFunctions.DetectCurrentUserSessionId();
                var sid = Impersonate.GetIdentityFromSession((int)session);
                if (sid != null)
                {
                    Log.Verbose(LogModule.Cleaners, $"OnWatch notification session {session}:{sid?.Name}, {sid?.Owner}");
                    // The Owner of the identity found for the session is turned into its string
                    // SID and used to open that user's hive under HKEY_USERS directly, without
                    // impersonation.
                    return readOnWatchNotificationPeriodRegValueBySID(sid.Owner.ToString(), defaultHours);
                }
            }
            catch { }
            return -1;
        }

        private int GetOnWatchNotificationPeriodByWMI(int defaultHours)
        {
            Log.Spam(LogModule.Cleaners, "Read OnWatch notification interval by WMI");
            try
            {
                // LogonType 2 selects interactive logons; the first account with a positive period
                // wins, and sessions are visited in the order WMI returns them.
                var logonSessions = WmiQueries.GetObj("Win32_LogonSession", WmiQueries.Win32_LogonSession, " WHERE LogonType=2", false);
                // GetObj is a lazy iterator, so Any() and the foreach below each run the WMI query
                // separately.
                if (logonSessions != null && logonSessions.Any())
                {
                    foreach (ManagementObject logonSession in logonSessions)
                    {
                        var accounts = WmiQueries.GetRelated(logonSession, "Win32_Account", WmiQueries.Win32_Account, false);
                        if (accounts != null && accounts.Any())
                        {
                            foreach (var account in accounts)
                            {
                                if (account != null)
                                {
                                    // When the account has no SID value, the null becomes an empty
                                    // segment in the registry path.
                                    var interval = readOnWatchNotificationPeriodRegValueBySID(account["SID"]?.ToString(), defaultHours);
                                    if (interval > 0)
                                    {
                                        Log.Verbose(LogModule.Cleaners, $"OnWatch notification interval: {interval}");
                                        return interval;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// Falls back to Win32_LoggedOnUser, which links logon sessions to accounts, and turns each
        /// account name into a SID through GlobalFunctions.GetUserSid.
        /// </summary>
        private int GetOnWatchNotificationPeriodByWMI2(int defaultHours)
        {
            Log.Spam(LogModule.Cleaners, "Read OnWatch notification interval by WMI");
            try
            {
                // ToArray runs the query once, and with print set to true every returned object is
                // logged before any is examined.
                var logonSessions2 = WmiQueries.GetObj("Win32_LoggedOnUser", WmiQueries.Win32_LoggedOnUser, "", true).ToArray();
                if (logonSessions2 != null && logonSessions2.Any())
                {
                    foreach (ManagementObject logonSession in logonSessions2)
                    {
                        if (logonSession != null)
                        {
                            // Antecedent holds the account's object path as text; only its Name
                            // value is taken, so the domain part is dropped.
                            var userName = extractUserName(logonSession["Antecedent"].ToString());
                            if (!string.IsNullOrEmpty(userName))
                            {
                                var sid = GlobalFunctions.GetUserSid(userName);
                                var interval = readOnWatchNotificationPeriodRegValueBySID(sid, defaultHours);
                                if (interval > 0)
                                {
                                    Log.Verbose(LogModule.Cleaners, $"OnWatch notification interval: {interval}");
                                    return interval;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// Example: for text ending in Domain="WORKGROUP",Name="user1" it returns user1; if the
        /// Name=" marker or its closing quote is missing, it returns an empty string, and nameStart
        /// is used only when the marker is found.
        /// </summary>
        private string extractUserName(string account)
        {
            var name = "Name=\"";
            var start = account.IndexOf(name);
            var nameStart = start + name.Length;
            if (start >= 0)
            {
                var nameEnd = account.IndexOf('"', nameStart);
                if (nameEnd >= 0)
                {
                    return account.Substring(nameStart, nameEnd - nameStart);
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Builds HKEY_USERS\&lt;sid&gt;\SOFTWARE, adds \Wow6432Node on a 64-bit OS, then the
        /// product subkey and SystemCare; as in the impersonated lookup, a missing value gives -1
        /// rather than defaultHours.
        /// </summary>
        private int readOnWatchNotificationPeriodRegValueBySID(string sid, int defaultHours)
        {
            var thirty2bit = Environment.Is64BitOperatingSystem ? @"\Wow6432Node" : "";
            var path = Path.Combine(String.Format(@"HKEY_USERS\" + sid + @"\SOFTWARE" + thirty2bit + @"\Dalrotia\Speedup"), "SystemCare");
            if (RegistryHelper.ValueExists(path, "OnWatchNotificationPeriod"))
            {
                var interval = RegistryHelper.ReadInteger(path, "OnWatchNotificationPeriod", defaultHours);
                Log.Verbose(LogModule.Cleaners, $"OnWatch notification interval from sid {sid}: {interval}");
                return interval;
            }
            return -1;
        }

        private static class WmiQueries
        {
            /// <summary>
            /// These property lists are used only for logging by printObject; they do not limit
            /// what is fetched, since GetObj selects all columns and GetRelated returns whole
            /// objects.
            /// </summary>
            public static readonly string[] Win32_Account = { "Caption", "Description", "Domain", "InstallDate", "LocalAccount", "Name",
                                                                "SID", "SIDType", "Status"};
            public static readonly string[] Win32_LoggedOnUser = { "Antecedent", "Dependent" };
            public static readonly string[] Win32_LogonSession = { "Caption", "Description", "InstallDate", "Name", "Status", "StartTime",
                                                                     "Caption", "Description", "InstallDate", "AuthenticationPackage", "LogonId", "LogonType"};

            /// <summary>
            /// Nothing runs until enumeration starts, and the searcher and collection are disposed
            /// when enumeration ends or the consumer stops early; filter is appended right after
            /// the class name, so it must be empty or begin with a space.
            /// </summary>
            public static IEnumerable<ManagementObject> GetObj(string objClass, IEnumerable<string> props, string filter, bool print)
            {
                using (ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(new System.Management.ManagementScope(@"root\CIMV2"),
                                                                                new System.Management.SelectQuery("SELECT * FROM " + objClass + filter)))
                {
                    using (ManagementObjectCollection oReturnCollection = oSearcher.Get())
                    {
                        if (oReturnCollection != null)
                        {
                            foreach (ManagementObject obj in oReturnCollection)
                            {
                                if (obj != null)
                                {
                                    if (print)
                                    {
                                        Log.Spam(LogModule.Win32LoggedOnUserChecker, objClass);
                                        printObject(obj, props);
                                    }
                                    yield return obj;
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Lazy like GetObj: mObj.GetRelated is called only when enumeration begins, and null
            /// entries are skipped.
            /// </summary>
            public static IEnumerable<ManagementObject> GetRelated(ManagementObject mObj, string objClass, IEnumerable<string> props, bool print)
            {
                ManagementObjectCollection collection = mObj.GetRelated(objClass);
                foreach (ManagementObject obj in collection)
                {
                    if (obj != null)
                    {
                        if (print)
                        {
                            Log.Spam(LogModule.Win32LoggedOnUserChecker, objClass);
                            printObject(obj, props);
                        }
                        yield return obj;
                    }
                }
            }

            public static void printObject(ManagementObject obj, IEnumerable<string> props)
            {
                if (obj == null)
                {
                    return;
                }
                var output = new List<string>();
                foreach (var prop in props)
                {
                    // Reading a property the object lacks can throw, so each read is guarded, and
                    // unreadable or null values are left out of the output.
                    string value = null;
                    try
                    {
                        value = obj[prop]?.ToString();
                    }
                    catch (Exception)
                    {
                    }

                    if (value != null)
                    {
                        if (prop == "Size" || prop == "SizeRemaining")
                        {
                            // 1073741824 is 1024 cubed, so for example 2147483648 bytes is logged
                            // as 2 GB.
                            output.Add(string.Format("{0}: {1} GB", prop, long.Parse(value) / 1073741824.0));
                        }
                        else
                        {
                            output.Add(prop + ": " + value);
                        }
                    }
                }
                // All collected lines are sent as a single Spam log entry, joined by newlines.
                Log.Spam(LogModule.Win32LoggedOnUserChecker, string.Join("\n", output));
            }
        }
    }
}
