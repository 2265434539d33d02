/*
 * Immutable pair of a process exit code and the application package it concerns, which the error
 * reporter turns into the reporting tool's command line.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting
{
    public class ErrorReportData
    {
        public int ExitCode { get; }

        public ApplicationPackageInfo PackageInfo { get; }

        public ErrorReportData(int exitCode, ApplicationPackageInfo packageInfo)
        {
            ExitCode = exitCode;
            PackageInfo = packageInfo;
        }
    }
}
