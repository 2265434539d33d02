/*
 * Keeps per-machine memory of which crash reports were uploaded and how many went out today, so
 * callers can cap uploads per day and skip duplicates. The constructor loads this state from the
 * registry under HKLM. Allowed answers before an upload, Register records a report after one
 * succeeds, and the finalizer writes the state back through Save. Report keys are compared without
 * regard to case. Count counts only newly registered keys and is cleared on the first Register of
 * a new day.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using Dalrotia.GameBooster.Core.CommonUtils;

using Microsoft.Win32;

namespace Dalrotia.GameBooster.Core.ErrorReporter
{
    /// <summary>
    /// Allowed checks the limit first, so LimitReached is returned even for a key that is already
    /// known.
    /// </summary>
    public enum AllowedResult
    {
        NewReport,
        LimitReached,
        ExistingReport
    }

    public class ErrorReportsObserver
    {
        private readonly List<string> _knownCrc = new List<string>();
        private readonly int _reportsPerDay;

        public string Version { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public int Count { get; private set; }

        public ErrorReportsObserver(int reportsPerDay)
        {
            _reportsPerDay = reportsPerDay;
            Version        = GetProgramFileVersion();
            TimeStamp      = DateTime.Now;
            Count          = 0;

            Load();
        }

        ~ErrorReportsObserver()
        {
            Save();
        }

        private static string GetProgramFileVersion()
        {
            var path = Assembly.GetExecutingAssembly().Location;
            return FileVersionInfo.GetVersionInfo(path).FileVersion;
        }

        /// <summary>
        /// Compares the calendar date only, so 23:59 and 00:01 of the next day count as different
        /// days although they are two minutes apart.
        /// </summary>
        private static bool IsSameDay(DateTime date1, DateTime date2)
        {
            return date1.Day == date2.Day && date1.Month == date2.Month && date1.Year == date2.Year;
        }

        private bool LimitReached()
        {
            // Blocks once today's count has reached the limit, so with a limit of 3 the fourth
            // upload on the same day is refused (was "Count >", which let a fourth one through).
            return IsSameDay(TimeStamp, DateTime.Now) && Count >= _reportsPerDay;
        }

        /// <summary>
        /// Runs only on a first-time Register, so Count goes back to 0 only when a new report is
        /// recorded on a later day. Until then LimitReached ignores the old count because the day
        /// differs.
        /// </summary>
        private void UpdateTimeStamp()
        {
            if (!IsSameDay(TimeStamp, DateTime.Now)) {
                Count = 0;
            }

            TimeStamp = DateTime.Now;
        }

        private bool Exists(string reportCrc)
        {
            return _knownCrc.Contains(reportCrc, StringComparer.CurrentCultureIgnoreCase);
        }

        public AllowedResult Allowed(string reportCrc)
        {
            if (LimitReached()) {
                return AllowedResult.LimitReached;
            }
            return !Exists(reportCrc) ? AllowedResult.NewReport : AllowedResult.ExistingReport;
        }

        public void Register(string reportCrc)
        {
            if (!Exists(reportCrc)) {
                _knownCrc.Add(reportCrc);
                UpdateTimeStamp();
                ++Count;
            }
        }

        /// <summary>
        /// Needs write access to HKLM; any failure is swallowed and the state of this run is not
        /// stored. Known keys are stored as one string joined with ';'.
        /// </summary>
        public void Save()
        {
            try {
                var key = Registry.LocalMachine.CreateSubKey(@"Software\Dalrotia\GameBooster\ErrorReports");

                if (key != null) {
                    key.SetValue("Version", Version, RegistryValueKind.String);
                    key.SetValue("Count", Count, RegistryValueKind.DWord);
                    key.SetValue("TimeStamp", TimeStamp.ToBinary(), RegistryValueKind.QWord);

                    var reported = string.Join(";", _knownCrc);
                    key.SetValue("Reported", reported, RegistryValueKind.String);
                    key.Close();
                }
            } catch (Exception) {
            }
        }

        public void Load()
        {
            _knownCrc.Clear();

            try {
                var key = Registry.LocalMachine.OpenSubKey(@"Software\Dalrotia\GameBooster\ErrorReports");

                if (key != null) {
                    // The casts expect the DWord and QWord kinds that Save writes; another kind
                    // throws, and the catch clears the known keys. Count and TimeStamp are read
                    // before the version check, so the daily limit carries across versions.
                    Count     = (int)key.GetValue("Count", 0);
                    TimeStamp = DateTime.FromBinary((long)key.GetValue("TimeStamp", DateTime.Now.ToBinary()));

                    var version = key.GetValue("Version", Version);
                    // When the stored version differs from this program's file version, the key
                    // list stays empty, so reports already sent by that other version count as new
                    // again.
                    if (version != null && Version.ToUpper() != version.ToString().ToUpper()) {
                        return;
                    }

                    var reported = key.GetValue("Reported", "");
                    if (reported != null && !string.IsNullOrWhiteSpace(reported.ToString())) {
                        _knownCrc.AddRange(reported.ToString().Split(';'));
                    }
                    key.Close();
                }
            } catch (Exception) {
                _knownCrc.Clear();
            }
        }

        public void Reset()
        {
            _knownCrc.Clear();
            Count     = 0;
            TimeStamp = DateTime.Now;
        }
    }
}
