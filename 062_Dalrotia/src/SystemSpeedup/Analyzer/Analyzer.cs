/*
 * Watches the machine for slow boots, low disk space and accumulated junk, and reports each
 * finding as an AnalyzerEventArgs through OnAnalyzerEvent. Start checks boot time once by reading
 * recent boot events from the event log. It then starts two repeating timers: one measures free
 * space on fixed drives, and the other adds up counts and sizes from the junk, registry and
 * privacy scanners. Each timer handler first calls IsSpeedupInstalled and stops both timers
 * instead of checking when it returns true. Thresholds and periods come from Settings, and
 * failures are logged through Log.Add rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Management;
using System.Timers;
using Microsoft.Win32;
using Dalrotia.Optimizer.Analyzer;
using Dalrotia.Optimizer.Analyzer.Scanners;

namespace Dalrotia.SystemSpeedup.Analyzer
{
    internal class Analyzer
    {
        private Timer _checkDiskSpaceTimer;
        private Timer _checkJunkTimer;
        private Timer _checkRegistryTimer;

        /// <summary>
        /// Returns true only when an uninstall entry whose name starts with the expected prefix has
        /// an InstallLocation holding the expected executable. A value of 1 for
        /// IgnoreSpeedupInstalled forces false without looking.
        /// </summary>
        public bool IsSpeedupInstalled()
        {
            if (Settings.Get(SettingName.IgnoreSpeedupInstalled) == 1)
            {
                return false;
            }
            // Both uninstall key paths are searched under the local machine hive, in this order.
            var keys = new List<string>
            {
                @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"
            };
            foreach (var keyName in keys)
            {
                try
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(keyName))
                    {
                        if (key == null)
                        {
                            continue;
                        }
                        foreach (var subKeyName in key.GetSubKeyNames())
                        {
                            if (!subKeyName.StartsWith("Dalrotia System Speedup"))
                            {
                                continue;
                            }
                            using (var subkey = key.OpenSubKey(subKeyName))
                            {
                                if (subkey == null)
                                {
                                    continue;
                                }
                                // If the entry has no InstallLocation, GetValue returns null and
                                // ToString throws. The catch below logs this, skips the rest of
                                // that uninstall key's entries, and moves on to the next key path.
                                var folder = subkey.GetValue("InstallLocation").ToString();
                                var fileName = System.IO.Path.Combine(folder, "QuaneTo.exe");
                                if (System.IO.File.Exists(fileName))
                                {
                                    Log.Add("Speedup is installed");
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Add("Check Speedup exists error: " + e.Message);
                }
            }
            Log.Add("Speedup is not installed");
            return false;
        }

        /// <summary>
        /// Raises the boot-time event at most once per call, then starts the repeating disk-space
        /// and junk timers. System.Timers.Timer intervals are in milliseconds, and Elapsed runs on
        /// thread-pool threads.
        /// </summary>
        public void Start()
        {
            uint bootTime;

            // The event object is built only when someone is subscribed; RaiseAnalyzerEvent checks
            // again.
            if (BootTimeIncreased(out bootTime) && OnAnalyzerEvent != null)
            {
                RaiseAnalyzerEvent(new BootTimeAnalyzerEventArgs
                {
                    BootTime = bootTime
                });
            }

            _checkDiskSpaceTimer = new Timer();
            _checkDiskSpaceTimer.Elapsed += TriggerCheckDiskSpace;
            _checkDiskSpaceTimer.Interval = Settings.Get(SettingName.CheckDiskSpacePeriod);
            _checkDiskSpaceTimer.Enabled = true;

            _checkJunkTimer = new Timer();
            _checkJunkTimer.Elapsed += TriggerCheckJunk;
            _checkJunkTimer.Interval = Settings.Get(SettingName.CheckJunkPeriod);
            _checkJunkTimer.Enabled = true;
        }

        /// <summary>
        /// Does nothing for timers that Start hasn't created. The timer handlers call this
        /// themselves once IsSpeedupInstalled reports true.
        /// </summary>
        public void Stop()
        {
            if (_checkDiskSpaceTimer != null)
                _checkDiskSpaceTimer.Stop();

            if (_checkJunkTimer != null)
                _checkJunkTimer.Stop();
        }

        public event EventHandler<AnalyzerEventArgs> OnAnalyzerEvent;

        private void RaiseAnalyzerEvent(AnalyzerEventArgs args)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list, because timer threads can raise events while subscribers change.
            var handler = OnAnalyzerEvent;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private bool IsWin8OrHigher()
        {
            // Example: version 6.2 gives true, 6.1 gives false, and any major version above 6
            // gives true.
            return Environment.OSVersion.Version.Major > 6 || 
                (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1);
        }

        /// <summary>
        /// Reads the two latest boot entries and decides whether to flag today's boot. bootTime
        /// receives the latest value only when true is returned; otherwise it stays 0.
        /// </summary>
        private bool BootTimeIncreased(out uint bootTime)
        {
            bootTime = 0;
            try
            {
                // Versions with a major number below 6 are skipped without reading the log.
                if (Environment.OSVersion.Version.Major < 6)
                {
                    return false;
                }
                var dictBootTime = ReadBootTime(2);
                if (dictBootTime.Count == 0)
                {
                    Log.Add("No boot time entries found in the event log");
                    return false;
                }
                // In this branch any entry dated today is reported, without comparing it to the
                // previous one.
                if (IsWin8OrHigher())
                {
                    if (dictBootTime.ElementAt(0).Key.Date == DateTime.Today)
                    {
                        bootTime = dictBootTime.ElementAt(0).Value;
                        Log.Add("Boot time was logged today");
                        return true;
                    }
                }
                else
                {
                    // On older versions the check needs two entries: the latest must be dated
                    // today and strictly greater than the one before. Example: values 45 then 30
                    // report 45; values 30 then 45 report nothing.
                    if (dictBootTime.Count == 1)
                    {
                        Log.Add("Only one boot time entry is found");
                        return false;
                    }
                    if (dictBootTime.ElementAt(0).Key.Date == DateTime.Today)
                    {
                        if (dictBootTime.ElementAt(0).Value > dictBootTime.ElementAt(1).Value)
                        {

                            bootTime = dictBootTime.ElementAt(0).Value;
                            Log.Add(string.Format("Boot time increased: old value = {0}, new value = {1}",
                                dictBootTime.ElementAt(1).Value, dictBootTime.ElementAt(0).Value));
                            return true;
                        }
                    }
                }
                Log.Add("Boot time is not increased");
            }
            catch (Exception e)
            {
                Log.Add("Can't compare boot time, error: " + e.Message);
            }
            return false;
        }

        private List<string> GetFixedDrives()
        {
            // The MediaType filter in this WMI query selects the logical disks treated as fixed
            // drives, and each DeviceID, such as C:, is collected.
            var searcher = new ManagementObjectSearcher(new SelectQuery("SELECT * FROM Win32_LogicalDisk WHERE MediaType = 12"));
            var res = new List<string>();
            foreach (ManagementBaseObject mObj in searcher.Get())
            {
                res.Add(mObj["DeviceID"].ToString());
            }
            return res;
        }

        /// <summary>
        /// Timer handler that compares free space on the system drive, then on all ready fixed
        /// drives combined, against MinAvailableSpace. It raises at most one disk-space event per
        /// tick.
        /// </summary>
        private void TriggerCheckDiskSpace(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                if (IsSpeedupInstalled())
                {
                    Stop();
                    return;
                }
                long totalAvailableSpace = 0, systemAvailableSpace = 0;
                var systemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                if (systemDrive != null)
                {
                    // Keeps only the letter and colon, for example C:, to compare with the first
                    // two characters of each DriveInfo.Name, such as C:\.
                    systemDrive = systemDrive.Substring(0, 2);
                }
                foreach (var drive in GetFixedDrives())
                {
                    var info = new System.IO.DriveInfo(drive);
                    Log.Add(string.Format("Drive {0}, type = {1}, ready = {2}", info.Name, info.DriveType, info.IsReady));
                    // Drives that aren't ready are logged but left out of both totals.
                    if (!info.IsReady)
                    {
                        continue;
                    }
                    if (info.Name.Substring(0, 2).Equals(systemDrive, StringComparison.InvariantCultureIgnoreCase))
                    {
                        systemAvailableSpace = info.AvailableFreeSpace;
                    }
                    totalAvailableSpace += info.AvailableFreeSpace;
                }
                // The setting is multiplied by 1024 twice, so it is treated as megabytes: 500
                // becomes 524,288,000 bytes.
                var minAvailableSpace = Settings.Get(SettingName.MinAvailableSpace) * 1024 * 1024;
                // A system-drive shortage takes priority, and the total is compared only when the
                // system drive has enough room. Example: with a 500 MB minimum, 300 MB free on the
                // system drive raises the system-drive event even if other drives have plenty of
                // space.
                if (systemAvailableSpace < minAvailableSpace)
                {
                    Log.Add(string.Format("Total available disk space = {0}, system drive = {1}", totalAvailableSpace, true));
                    RaiseAnalyzerEvent(new DiskSpaceAnalyzerEventArgs {AvailableFreeSpace = systemAvailableSpace, SystemDrive = true});
                }
                else if (totalAvailableSpace < minAvailableSpace)
                {
                    Log.Add(string.Format("Total available disk space = {0}, system drive = {1}", totalAvailableSpace, false));
                    RaiseAnalyzerEvent(new DiskSpaceAnalyzerEventArgs {AvailableFreeSpace = totalAvailableSpace, SystemDrive = false});
                }
                else
                {
                    Log.Add(string.Format("Total available disk space = {0}", totalAvailableSpace));
                }
            }
            catch (Exception e)
            {
                Log.Add("Failed checking disk space, error: " + e.Message);
            }
        }

        /// <summary>
        /// Timer handler that sums issue counts from all three scanners and sizes from the junk and
        /// privacy scanners. It raises one junk event when either the count or the size exceeds its
        /// setting.
        /// </summary>
        private void TriggerCheckJunk(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                if (IsSpeedupInstalled())
                {
                    Stop();
                    return;
                }
                long numberOfIssues = 0, size = 0;
                // Each Add method catches its own errors, so a failing scanner only leaves its
                // share out of the totals.
                AddJunkStatistics(ref numberOfIssues, ref size);
                AddRegistryStatistics(ref numberOfIssues);
                AddPrivacyStatistics(ref numberOfIssues, ref size);
                // Both comparisons are strict, so a count exactly equal to NumberOfJunkFiles
                // doesn't fire the event.
                if (numberOfIssues > Settings.Get(SettingName.NumberOfJunkFiles) || 
                    size > Settings.Get(SettingName.SizeOfJunkFiles))
                {
                    RaiseAnalyzerEvent(new JunkAnalyzerEventArgs
                    {
                        NumberOfFiles = numberOfIssues,
                        Size = size
                    });
                }
            }
            catch (Exception e)
            {
                Log.Add("Failed checking junk, error: " + e.Message);
            }
        }

        private void AddJunkStatistics(ref long numberOfFiles, ref long size)
        {
            try
            {
                // A fresh scanner is created on every tick, with its log routed to Log.Add.
                var junkScanner = new JunkScanner
                {
                    Log = Log.Add
                };
                long numberOfIssues = 0, issueSize = 0;
                junkScanner.CalculateJunk(ref numberOfIssues, ref issueSize);
                numberOfFiles += numberOfIssues;
                size += issueSize;
                Log.Add(string.Format("Total number of junk files = {0}, size = {1}", numberOfIssues, issueSize));
            }
            catch (Exception e)
            {
                Log.Add("Failed calculating junk, error: " + e.Message);
            }
        }

        /// <summary>
        /// Registry scanning contributes only a count. CalculateJunk writes that count only on
        /// success, so a failed or rule-less scan adds 0 here.
        /// </summary>
        private void AddRegistryStatistics(ref long numberOfIssues)
        {
            try
            {
                var scan = new RegistryScanner
                {
                    Log = Log.Add
                };
                long numberOfRegistryIssues = 0;
                scan.CalculateJunk(ref numberOfRegistryIssues);
                numberOfIssues += numberOfRegistryIssues;
                Log.Add(string.Format("Total number of registry issues = {0}", numberOfRegistryIssues));
            }
            catch (Exception e)
            {
                Log.Add("Failed calculating registry, error: " + e.Message);
            }
        }

        private void AddPrivacyStatistics(ref long numberOfFiles, ref long size)
        {
            try
            {
                var scan = new Optimizer.Analyzer.Scanners.PrivacyScanner
                {
                    Log = Log.Add
                };
                long numberOfPrivacyIssues = 0, privacyIssueSize = 0;
                scan.CalculateJunk(ref numberOfPrivacyIssues, ref privacyIssueSize);
                numberOfFiles += numberOfPrivacyIssues;
                size += privacyIssueSize;
                Log.Add(string.Format("Total privacy issues = {0}, size = {1}", numberOfPrivacyIssues, privacyIssueSize));
            }
            catch (Exception e)
            {
                Log.Add("Failed calculating privacy, error: " + e.Message);
            }
        }

        /// <summary>
        /// Read last entries from the performance event log and returns a dictionary of boot datetime and boot time,
        /// ordered from latest to earliest.
        /// </summary>
        /// <param name="numOfLastItems">number of last entries to be read</param>
        /// <returns>a dictionary of boot time (DateTime) and boot time value (uint)</returns>
        public Dictionary<DateTime, uint> ReadBootTime(int numOfLastItems)
        {
            var result = new Dictionary<DateTime, uint>();
            // result stays empty for a non-positive count, an empty log, or a read error that
            // occurs before anything is added.
            if (numOfLastItems < 1)
            {
                return result;
            }
            try
            {
                var bootTimes = new Dictionary<DateTime, uint>();
                using (var stream = new EventLogReader(new EventLogQuery("Microsoft-Windows-Diagnostics-Performance/Operational", PathType.LogName, "*")))
                {
                    var ev = stream.ReadEvent();
                    while (ev != null)
                    {
                        // Only events with Id 100 are used. Property 1 is cast to the key date and
                        // property 5 to the value.
                        if (ev.Id == 100)
                        {
                            var date = (DateTime) ev.Properties[1].Value;
                            var value = (uint) ev.Properties[5].Value/1000; // seconds
                            // A repeated date overwrites the earlier value, so the last event read
                            // for that timestamp wins.
                            if (bootTimes.ContainsKey(date))
                            {
                                bootTimes[date] = value;
                            }
                            else
                            {
                                bootTimes.Add(date, value);
                            }
                        }
                        ev = stream.ReadEvent();
                    }
                }
                if (bootTimes.Count == 0)
                {
                    return result;
                }
                var totalValues = bootTimes.Count;
                if (numOfLastItems > totalValues)
                {
                    numOfLastItems = totalValues;
                }
                // Copies entries from the end of bootTimes' enumeration order backwards. Example:
                // with 5 entries and numOfLastItems 2, positions 4 then 3 are added, so position 4
                // becomes the first element of result.
                for (int i = totalValues - 1; i >= totalValues - numOfLastItems; i--)
                {
                    result.Add(bootTimes.ElementAt(i).Key, bootTimes.ElementAt(i).Value);
                }
            }
            catch (Exception e)
            {
                // A failure is logged, and whatever result already holds is returned.
                Log.Add("Error reading performance event log: " + e.Message);
            }
            return result;
        }
    }
}
