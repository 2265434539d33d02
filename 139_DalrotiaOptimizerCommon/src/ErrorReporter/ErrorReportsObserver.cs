using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Common.ErrorReporter
{
    public enum AllowedResult
    {
        NewReport,
        LimitReached,
        ExistingReport
    }

    /// <summary>
    ///     Used to allow or disallow registration of new error reports based on if the limit is reached or a report was
    ///     already reported.
    /// </summary>
    public class ErrorReportsObserver
    {
        #region Private Methods

        private static string GetProgramFileVersion()
        {
            var executable = Assembly.GetExecutingAssembly().Location;
            return FileVersionInfo.GetVersionInfo(executable).FileVersion;
        }

        private static bool IsSameDay(DateTime date1, DateTime date2)
        {
            return (date1.Day == date2.Day) && (date1.Month == date2.Month) && (date1.Year == date2.Year);
        }

        /// <summary>
        /// Count must exceed the limit, so with a limit of 3 a fourth report on the same day is
        /// still allowed.
        /// </summary>
        private bool LimitReached()
        {
            return IsSameDay(TimeStamp, DateTime.Now) && (Count > _reportsPerDay);
        }

        /// <summary>
        /// Count restarts at zero on the first registration of a new calendar day.
        /// </summary>
        private void UpdateTimeStamp()
        {
            if (!IsSameDay(TimeStamp, DateTime.Now))
                Count = 0;
            TimeStamp = DateTime.Now;
        }

        private bool Exists(string reportCrc)
        {
            // Matching ignores case, so "abcd1234" and "ABCD1234" count as the same report.
            return _knownCrc.Contains(reportCrc, StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// "SystemSpeedup" is stored under the "Speedup" registry key; any other product uses its
        /// own name.
        /// </summary>
        private string GetProductRegistryName()
        {
            if (!_productName.Equals("SystemSpeedup", StringComparison.InvariantCultureIgnoreCase))
                return _productName;

            return "Speedup";
        }

        #endregion

        private readonly int _reportsPerDay;
        private readonly List<string> _knownCrc = new List<string>();
        private string _productName = string.Empty;

        #region Public Properties

        /// <summary>
        ///     The Speedup product version number.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        ///     The timestamp of the last time an error reportCrc was registered.
        /// </summary>
        public DateTime TimeStamp { get; private set; }

        /// <summary>
        ///     The number of reports received since the current timestamp.
        /// </summary>
        public int Count { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Create new instance and load last know timestamp, count, version and reported CRCs from the registry.
        /// </summary>
        /// <remarks>
        ///     If a different version is found in the registry the data will not be loaded.
        /// </remarks>
        /// <param name="productName"></param>
        /// <param name="reportsPerDay"></param>
        public ErrorReportsObserver(string productName, int reportsPerDay)
        {
            _productName = productName;
            _reportsPerDay = reportsPerDay;
            Version = GetProgramFileVersion();
            TimeStamp = DateTime.Now;
            Count = 0;

            Load();
        }

        /// <summary>
        /// The finalizer saves as well, so state is persisted even if Save is never called
        /// explicitly.
        /// </summary>
        ~ErrorReportsObserver()
        {
            Save();
        }

        /// <summary>
        ///     Checks if the specified CRC can be registered.
        /// </summary>
        /// <param name="reportCrc">
        ///     The crc of an error report to check.
        /// </param>
        /// <returns>
        ///     NewReport if a new report can be registered, LimitReached if the reports-per-day limit was reached and
        ///     ReportExists if the report was already registered.
        /// </returns>
        public AllowedResult Allowed(string reportCrc)
        {
            // The limit is checked before duplicates, so a known report returns LimitReached once
            // the limit is hit.
            if (LimitReached())
                return AllowedResult.LimitReached;

            if (!Exists(reportCrc))
                return AllowedResult.NewReport;

            return AllowedResult.ExistingReport;
        }

        /// <summary>
        ///     Registers the specified crc.
        /// </summary>
        /// <param name="reportCrc">
        ///     The crc of an error report to register.
        /// </param>
        public void Register(string reportCrc)
        {
            if (Exists(reportCrc)) return;
            _knownCrc.Add(reportCrc);
            UpdateTimeStamp();
            ++Count;
        }

        /// <summary>
        ///     Saves the current timestamp, count and list of reported crcs to the registry.
        /// </summary>
        public void Save()
        {
            try
            {
                var regKey = Registry.LocalMachine.CreateSubKey($@"Software\Dalrotia\{GetProductRegistryName()}\ErrorReports");
                if (regKey != null)
                {
                    regKey.SetValue("Version", Version, RegistryValueKind.String);
                    regKey.SetValue("Count", Count, RegistryValueKind.DWord);
                    // ToBinary keeps the DateTimeKind, which FromBinary in Load restores.
                    regKey.SetValue("TimeStamp", TimeStamp.ToBinary(), RegistryValueKind.QWord);

                    var reported = string.Join(";", _knownCrc);
                    regKey.SetValue("Reported", reported, RegistryValueKind.String);
                    regKey.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     Loads the last saved timestamp, count and list of reported crcs from the registry. If the version does not match a
        ///     new instance will be created.
        /// </summary>
        /// <remarks>
        ///     If a different version is found in the registry the data will not be loaded.
        /// </remarks>
        public void Load()
        {
            _knownCrc.Clear();

            // try to observe the stats in the registry
            try
            {
                var regKey = Registry.LocalMachine.OpenSubKey($@"Software\Dalrotia\{GetProductRegistryName()}\ErrorReports");
                if (regKey != null)
                {
                    // Count and TimeStamp are loaded before the version check, so they survive a
                    // version change while the known CRC list does not.
                    Count = (int) regKey.GetValue("Count", 0);
                    TimeStamp = DateTime.FromBinary((long) regKey.GetValue("TimeStamp", DateTime.Now.ToBinary()));

                    // When no Version value exists the current one is the default, so a missing
                    // value counts as a match.
                    var registryValue = regKey.GetValue("Version", Version);
                    if (registryValue != null &&
                        !Version.ToUpper().Equals(registryValue.ToString().ToUpper()))
                    {
                        //Program version changed. Reset the registry values.
                        return;
                    }

                    registryValue = regKey.GetValue("Reported", "");
                    // Values are joined with ';' in Save, so a CRC containing ';' would split into
                    // two entries.
                    if (registryValue != null && !string.IsNullOrWhiteSpace(registryValue.ToString()))
                        _knownCrc.AddRange(registryValue.ToString().Split(';'));

                    regKey.Close();
                }
            }
            catch (Exception)
            {
                _knownCrc.Clear();
            }
        }

        /// <summary>
        ///     Resets the list of known crcs, timestamp and count.
        /// </summary>
        public void Reset()
        {
            _knownCrc.Clear();
            Count = 0;
            TimeStamp = DateTime.Now;
        }

        #endregion
    }
}
