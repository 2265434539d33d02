/*
 * Install-specific operation settings that extend OperationInfo. They hold a hook to run before
 * installing and callbacks that turn an OperationResult into tracking properties after an install
 * or a retry. They also hold a callback that builds retry arguments from a result, plus the
 * certificates, log locations, log error detection and environment variables for the run.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class InstallInfo : OperationInfo
    {
        public Action PreInstallAction { get; set; }

        public Func<OperationResult, IEnumerable<TrackingProperty>> PostRetryInstallAction { get; set; }

        public Func<OperationResult, IEnumerable<TrackingProperty>> PostInstallAction { get; set; }

        public IEnumerable<CertificateInfo> RequiredCertificates { get; set; }

        public string UnpackedExecutableName { get; set; }

        public LogFileLocation LogFileLocation { get; set; }

        public ILogErrorDetectionStrategy LogErrorDetection { get; set; }

        public Func<OperationResult, string> RetryArguments { get; set; }

        /// <summary>
        /// Null unless assigned; nothing here supplies an empty default.
        /// </summary>
        public Dictionary<string, string> EnvironmentVariables { get; set; }
    }
}
