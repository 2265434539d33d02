/*
 * Uploads crash report text files from a directory to Sentry and deletes the ones that need no
 * further handling. ProcessDirectory hands each .txt file to ProcessFile, which takes a key from
 * the file name and calls UploadReport. UploadReport asks ErrorReportsObserver whether to send,
 * parses the file with ErrorReportParser and sends it through SendMessage with SharpRaven. The
 * daily limit is 3 reports, or 15 when the registry license state contains "beta". A file is
 * deleted when it was uploaded or already known, and kept when the limit was hit or no upload id
 * came back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using Dalrotia.GameBooster.Core.CommonUtils;

using Microsoft.Win32;

using SharpRaven;
using SharpRaven.Data;
using SharpRaven.Logging;

namespace Dalrotia.GameBooster.Core.ErrorReporter
{
    public class ErrorReportsProcessor
    {
        private static string SentryDsn {
            get {
                string val = null;
                try {
                    // A "SentryDsn" value under the product key replaces the built-in DSN (points the upload at a local endpoint).
                    var dsn = Registry.GetValue(GlobalDefinitions.ProductRegKey, "SentryDsn", null) as string;
                    if (!string.IsNullOrEmpty(dsn)) return dsn;
                    val = Registry.GetValue(GlobalDefinitions.ProductRegKey, "SentryProject", null) as string;
                }
                catch {
                    // Value does not exists, fallback to production
                }

                // The comparison is exact and case-sensitive; any other SentryProject value, a
                // missing value or a read error selects the production DSN.
                return val == "DEV" ? SentryDsnDev : SentryDsnProd;
            }
        }

        private const string SentryDsnDev = "https://DEV_PUBLIC_KEY@sentry.example/11";
        private const string SentryDsnProd = "https://PROD_PUBLIC_KEY@sentry.example/10";

        private const int ReportsPerDay = 3;
        private const int BetaReportsPerDay = 15;

        private readonly ErrorReportsObserver _observer;

        private readonly int _reportsPerDay = ReportsPerDay;
        private readonly string _licenseType;

        public ErrorReportsProcessor()
        {
            _licenseType = GetLicenseType();
            if (_licenseType.ToLower().Contains("beta"))
            {
                _reportsPerDay = BetaReportsPerDay;
            }
            _observer = new ErrorReportsObserver(_reportsPerDay);
        }

        private string SendMessage(string msg, Dictionary<string, string> tags, Dictionary<string, string> extras)
        {
            // A new client is built for each message; its SentryDataScrubber filter is applied to
            // the serialized event to strip user and machine names.
            var sentryClient = new RavenClient(SentryDsn)
            {
                Logger = Assembly.GetExecutingAssembly().GetName().Name,
                Release = GetReleaseVersion(tags),
                LogScrubber = new LogScrubber{ Filters = { new SentryDataScrubber() } }
            };

            var uploadId = string.Empty;
            var sentryEvent = new SentryEvent(msg)
            {
                Level = ErrorLevel.Error
            };

            foreach (var kv in tags)
            {
                sentryEvent.Tags.Add(kv.Key, kv.Value);
            }
            sentryEvent.Extra = extras;
            uploadId = sentryClient.Capture(sentryEvent);

            // UploadReport treats an empty id as a failed upload, so the report is neither
            // registered nor deleted.
            if (!string.IsNullOrEmpty(uploadId))
            {
                Log.Info(LogModule.CORE_ERRORREPORTER, "Report uploaded as: " + uploadId);
            }
            
            return uploadId;
        }

        private bool UploadReport(string reportCrc, string reportFileName)
        {
            var res = _observer.Allowed(reportCrc);
            switch (res) {
                case AllowedResult.NewReport: {
                    Log.Info(LogModule.CORE_ERRORREPORTER, "Parsing new report");
                    var parser = new ErrorReportParser(reportFileName);
                    var tags = new Dictionary<string, string>{ 
                        { "version", parser.Version }, 
                        { "crc", reportCrc },
                        { "license", _licenseType },
                        { "device", DeviceId.Get()}
                    };

                    var extras = new Dictionary<string, string>();
                    // Only these four sections are sent, each trimmed and under a numbered key;
                    // blank ones are left out, and the other parsed sections are not sent.
                    if (!string.IsNullOrWhiteSpace(parser.Header))        extras.Add("01_header", parser.Header.Trim());
                    if (!string.IsNullOrWhiteSpace(parser.Stacktrace))    extras.Add("02_details", parser.Stacktrace.Trim());
                    if (!string.IsNullOrWhiteSpace(parser.RecentlyUsed))  extras.Add("03_recentlyused", parser.RecentlyUsed.Trim());
                    if (!string.IsNullOrWhiteSpace(parser.LogOutput))     extras.Add("04_logoutput", parser.LogOutput.Trim());
                    if (!string.IsNullOrEmpty(SendMessage(parser.ExceptionMessage, tags, extras))) {
                        _observer.Register(reportCrc);
                        return true;
                    }

                    return false;
                }
                // Returning true makes ProcessFile delete the file, so a duplicate report is
                // removed without another upload.
                case AllowedResult.ExistingReport: {
                    Log.Info(LogModule.CORE_ERRORREPORTER, "Skipping existing report");
                    return true;
                }
                // Returning false keeps the file on disk, so it can be tried again on a later run
                // after the day changes.
                case AllowedResult.LimitReached: {
                    Log.Info(LogModule.CORE_ERRORREPORTER, "Limit reached");
                    return false;
                }
                default: {
                    Log.Verbose(LogModule.CORE_ERRORREPORTER, "UploadReport false: " + _observer.Allowed(reportCrc));
                    return false;
                }
            }
        }

        /// <summary>
        /// Takes the 8 characters just before the first dot as the report key. For example,
        /// "report_ab12cd34.txt" has its dot at index 15, so Substring(7, 8) gives "AB12CD34". A
        /// name whose first dot comes before index 8 gets "00000000", so all such files share one
        /// key.
        /// </summary>
        private static string GetCrcFromFileName(string fileName)
        {
            var name = Path.GetFileName(fileName);
            if (!string.IsNullOrEmpty(name) && name.Length >= 9 && name.IndexOf('.') >= 8) {
                name = name.Substring(name.IndexOf('.') - 8, 8).ToUpper();
            } else {
                name = "00000000";
            }

            return name;
        }

        /// <summary>
        /// Reads LicenseState from the registry; a missing key, a blank value or a read error gives
        /// "free". The result is lower-case, and the constructor looks for "beta" in it.
        /// </summary>
        private static string GetLicenseType()
        {
            var licenseType = "free";
            try
            {
                var key = Registry.LocalMachine.OpenSubKey(@"Software\Dalrotia\Speedup\General");
                if (key != null)
                {
                    var consentGrantedObj = key.GetValue("LicenseState", licenseType);
                    if (consentGrantedObj != null && !string.IsNullOrWhiteSpace(consentGrantedObj.ToString()))
                    {
                        licenseType = consentGrantedObj.ToString();
                    }
                    key.Close();
                }
            }
            catch (Exception)
            {
                licenseType = "free";
            }

            return licenseType.ToLower();
        }

        private string GetReleaseVersion(Dictionary<string, string> tags)
        {
            if (tags.ContainsKey("version")) {
                var version = tags["version"].Split('.');
                if (version.Length >= 3) {
                    return $"{version[0]}.{version[1]}.{version[2]}";
                }
            }

            var appVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return $"{appVersion.FileMajorPart}.{appVersion.FileMinorPart}.{appVersion.FileBuildPart}";
        }

        private void ProcessFile(string fileName)
        {
            if (File.Exists(fileName)) {
                Log.Info(LogModule.CORE_ERRORREPORTER, "Processing report: " + fileName);
                var crc = GetCrcFromFileName(fileName);
                Log.Info(LogModule.CORE_ERRORREPORTER, "With crc: " + crc);
                if (UploadReport(crc, fileName)) {
                    Log.Info(LogModule.CORE_ERRORREPORTER, "Deleting report: " + fileName);
                    File.Delete(fileName);
                }
            }
        }

        public void ProcessDirectory(string reportsDir)
        {
            if (Directory.Exists(reportsDir)) {
                // The search includes subdirectories. An exception from one file, such as a parse
                // or delete error, is not caught here and stops processing of the remaining files.
                var files = Directory.GetFiles(reportsDir, "*.txt", SearchOption.AllDirectories);
                foreach (var file in files) {
                    ProcessFile(file);
                }
            }
        }
    }
}
