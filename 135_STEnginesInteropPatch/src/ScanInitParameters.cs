/*
 * Mutable settings for initializing the patch scanner. They cover a license object or license file
 * with password, the patch catalog path, custom scan specification paths, trace options, lower
 * priority and warnings-as-errors for custom scan builds. The constructor sets every string to
 * empty and the path list to an empty array, while License starts null. The setters for License,
 * LicenseFilePath, LicensingPassword, STPatchCatalogPath and the specification paths go through
 * ArgChecker.ThrowIfNull. The path list is copied to a new array on set, so later changes to the
 * caller's collection do not reach these settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ST.Engines.Interop.Patch
{
    public sealed class ScanInitParameters
    {
        bool _customScanBuildWarningsAsErrors;

        string[] _customScanSpecificationPaths;

        License _license;

        string _licenseFilePath;

        string _licensingPassword;

        bool _lowerPriorityClass;

        string _stPatchCatalogPath;

        bool _traceEnabled;

        string _traceLogPath;

        public ScanInitParameters()
        {
            // Defaults: custom scan build warnings count as errors, and tracing and lower priority
            // are off.
            _customScanBuildWarningsAsErrors = true;
            _customScanSpecificationPaths = new string[0];
            _stPatchCatalogPath = String.Empty;
            _licenseFilePath = String.Empty;
            _licensingPassword = String.Empty;
            _lowerPriorityClass = false;
            _traceEnabled = false;
            _traceLogPath = String.Empty;
        }

        public bool CustomScanBuildWarningsAsErrors
        {
            get { return _customScanBuildWarningsAsErrors; }
            set { _customScanBuildWarningsAsErrors = value; }
        }

        public IReadOnlyList<string> CustomScanSpecificationPaths
        {
            get { return _customScanSpecificationPaths; }
            set
            {
                ArgChecker.ThrowIfNull("CustomScanSpecificationPaths", value);
                _customScanSpecificationPaths = value.ToArray();
            }
        }

        /// <summary>
        /// No default; this stays null until set.
        /// </summary>
        public License License
        {
            get { return _license; }
            set
            {
                ArgChecker.ThrowIfNull("License", value);
                _license = value;
            }
        }

        public string LicenseFilePath
        {
            get { return _licenseFilePath; }
            set
            {
                ArgChecker.ThrowIfNull("LicenseFilePath", value);
                _licenseFilePath = value;
            }
        }

        public string LicensingPassword
        {
            get { return _licensingPassword; }
            set
            {
                ArgChecker.ThrowIfNull("LicensingPassword", value);
                _licensingPassword = value;
            }
        }

        public bool LowerPriorityClass
        {
            get { return _lowerPriorityClass; }
            set { _lowerPriorityClass = value; }
        }

        public string STPatchCatalogPath
        {
            get { return _stPatchCatalogPath; }
            set
            {
                ArgChecker.ThrowIfNull("STPatchCatalogPath", value);
                _stPatchCatalogPath = value;
            }
        }

        public bool TraceEnabled
        {
            get { return _traceEnabled; }
            set { _traceEnabled = value; }
        }

        public string TraceLogPath
        {
            get { return _traceLogPath; }
            set { _traceLogPath = value; }
        }
    }
}
