/*
 * Uploads crash report text files from a directory to Sentry and deletes each file that needs no
 * further attempt. ProcessDirectory walks every .txt file, and ProcessFile derives an
 * eight-character key from the file name. UploadReport then asks the ErrorReportsObserver whether
 * that key is new, already sent or over the daily limit. New reports are parsed by
 * ErrorReportParser and sent by SendMessage, and only a non-empty event id registers the key. A
 * true result from UploadReport is what lets ProcessFile delete the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using SharpRaven;
using SharpRaven.Data;
using SharpRaven.Logging;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Common.ErrorReporter
{
    /// <summary>
    /// Used to process error report files for upload.
    /// </summary>
    public class ErrorReportsProcessor
    {
        #region Private Methods

        /// <summary>
        /// Builds a fresh client per report, with the release from GetReleaseVersion and a scrubber
        /// that rewrites the serialized event through SentryDataScrubber before sending.
        /// UploadReport treats a null or empty id as a failed send.
        /// </summary>
        private string SendMessage(string msg, Dictionary<string, string> tags, Dictionary<string, string> extras)
        {
            var ravenClient = new RavenClient(_sentryDsn);
            ravenClient.Logger = "Dalrotia.Optimizer.Common.ErrorReporter";
            ravenClient.Release = GetReleaseVersion(tags);

            var logScrubber = new LogScrubber();
            logScrubber.Filters.Add(new SentryDataScrubber());
            ravenClient.LogScrubber = logScrubber;

            var ev = new SentryEvent(msg) {Level = ErrorLevel.Error};

            foreach (var tag in tags)
            {
                ev.Tags.Add(tag.Key, tag.Value);
            }

            ev.Extra = extras;

            var crashId = ravenClient.Capture(ev);

            if (!string.IsNullOrEmpty(crashId))
                Log.Info(LogModule.CommonTools, "Report uploaded as: " + crashId);

            return crashId;
        }

        /// <summary>
        /// Returns true when the file may be deleted: after a successful upload, for an invalid
        /// report and for a key already sent. It returns false on the daily limit or a failed send,
        /// so the file stays for a later run.
        /// </summary>
        private bool UploadReport(string reportCrc, string reportFileName)
        {
            switch (_observer.Allowed(reportCrc))
            {
                case AllowedResult.NewReport:
                    Log.Info(LogModule.CommonTools, "Parsing new report");
                    var report = new ErrorReportParser(reportFileName);
                    // Validity needs both a version line and an exception message line; a file
                    // failing this returns true and is deleted without being sent.
                    if (!report.IsValid())
                    {
                        Log.Warning(LogModule.CommonTools, "Skipping invalid report");
                        return true;
                    }

                    var tags = new Dictionary<string, string>
                    {
                        {"version", report.Version},
                        {"crc", reportCrc},
                        {"license", _licenseType},
                        {"device", DeviceId.Get()}
                    };

                    // Only the header, stack trace, recently-used and log sections are sent, each
                    // trimmed and only when not blank; the other parsed sections are not uploaded.
                    var extras = new Dictionary<string, string>();
                    if (!string.IsNullOrWhiteSpace(report.Header))
                        extras.Add("01_header", report.Header.Trim());
                    if (!string.IsNullOrWhiteSpace(report.Stacktrace))
                        extras.Add("02_details", report.Stacktrace.Trim());
                    if (!string.IsNullOrWhiteSpace(report.RecentlyUsed))
                        extras.Add("03_recentlyused", report.RecentlyUsed.Trim());
                    if (!string.IsNullOrWhiteSpace(report.LogOutput))
                        extras.Add("04_logoutput", report.LogOutput.Trim());

                    // Registering only after a non-empty id keeps a failed send from marking the
                    // key as known, so the next run still treats it as new.
                    if (!string.IsNullOrEmpty(SendMessage(report.ExceptionMessage, tags, extras)))
                    {
                        _observer.Register(reportCrc);
                        return true;
                    }
                    return false;

                case AllowedResult.ExistingReport:
                    Log.Info(LogModule.CommonTools, "Skipping existing report");
                    return true;

                case AllowedResult.LimitReached:
                    Log.Info(LogModule.CommonTools, "Limit reached");
                    return false;
            }
            Log.Verbose(LogModule.CommonTools,"UploadReport false: " + _observer.Allowed(reportCrc));
            return false;
        }

        /// <summary>
        /// Takes the eight characters just before the first dot and upper-cases them. For example,
        /// report_1a2b3c4d.txt has its first dot at index 15, so Substring(7, 8) gives 1A2B3C4D.
        /// Every name whose first dot sits before index 8 maps to 00000000.
        /// </summary>
        private static string GetCrcFromFileName(string fileName)
        {
            var name = Path.GetFileName(fileName);
            if (!string.IsNullOrEmpty(name) && name.Length >= 9 && name.IndexOf('.') >= 8)
            {
                name = name.Substring(name.IndexOf('.') - 8, 8).ToUpper();
            }
            else
            {
                name = "00000000";
            }
            return name;
        }

        /// <summary>
        /// Reads LicenseType from the product's General key under LocalMachine and lower-cases it.
        /// It falls back to free when the key or value is missing or blank, or when reading throws.
        /// </summary>
        private static string GetLicenseType(string productName)
        {
            var defaultValue = "free";
            try
            {
                var regKey = Registry.LocalMachine.OpenSubKey($@"Software\Dalrotia\{productName}\General");
                if (regKey != null)
                {
                    var registryValue = regKey.GetValue(@"LicenseType", defaultValue);
                    if (registryValue != null && !string.IsNullOrWhiteSpace(registryValue.ToString()))
                        defaultValue = registryValue.ToString();

                    regKey.Close();
                    }
            }
            catch (Exception)
            {
                defaultValue = "free";
            }
            return defaultValue.ToLower();
        }

        private string GetReleaseVersion(Dictionary<string, string> tags)
        {
            //in case somebody forgets to put together a 4-digit version number
            if (tags.ContainsKey("version"))
            {
                var parts = tags["version"].Split('.');
                if (parts.Length >= 3)
                    return $"{parts[0]}.{parts[1]}.{parts[2]}";
            }

            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            return $"{versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}.{versionInfo.FileBuildPart}";
        }
        #endregion

        /// <summary>
        /// These are the daily limits handed to the observer, which blocks only once the same-day
        /// count exceeds the limit. With 3, Count is still 3 when the fourth check runs, so a
        /// fourth upload is allowed that day.
        /// </summary>
        private const int ReportsPerDay = 3;
        private const int BetaReportsPerDay = 15;
        private readonly ErrorReportsObserver _observer;
        private readonly string _licenseType;
        private readonly string _sentryDsn;

        private readonly int _reportsPerDay = ReportsPerDay;

        #region Public Methods

        /// <summary>
        /// An explicit license argument wins over the registry value, and any license containing
        /// beta raises the limit to 15. Creating the observer loads the saved count and known keys,
        /// so limits carry across runs.
        /// </summary>
        public ErrorReportsProcessor(string productName, string licenseType, string sentryDsn)
        {
            _licenseType = string.IsNullOrWhiteSpace(licenseType) ? GetLicenseType(productName) : licenseType.ToLower();
            _sentryDsn = sentryDsn;

            if(_licenseType.ToLower().Contains("beta"))
                _reportsPerDay = BetaReportsPerDay;

            _observer = new ErrorReportsObserver(productName, _reportsPerDay);
        }

        private void ProcessFile(string fileName)
        {
            if (!File.Exists(fileName))
                return;

            Log.Info(LogModule.CommonTools, "Processing report: " + fileName);

            var crc = GetCrcFromFileName(fileName);

            Log.Info(LogModule.CommonTools, "With crc: " + crc);

            if (!UploadReport(crc, fileName))
                return;

            Log.Info(LogModule.CommonTools, "Deleting report: " + fileName);
            File.Delete(fileName);
        }

        /// <summary>
        /// Also searches subdirectories; a missing directory is ignored without logging.
        /// </summary>
        public void ProcessDirectory(string reportsDir)
        {
            if (!Directory.Exists(reportsDir))
                return;

            foreach (var fileName in Directory.GetFiles(reportsDir, "*.txt", SearchOption.AllDirectories))
                ProcessFile(fileName);
        }
        #endregion
    }
}
