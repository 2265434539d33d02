/*
 * Starts the external error-reporting process for a failed package, but only when the package
 * declares a log file location. Otherwise it returns silently. The report data is wrapped in a run
 * context and passed to a newly created reporting process.
 */
using System.IO;
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting
{
    [ExportEx(typeof(IErrorReporter))]
    public class ErrorReporter : IErrorReporter
    {
        private readonly IErrorReportingProcessFactory _errorReportingProcessFactory;

        public ErrorReporter(IErrorReportingProcessFactory errorReportingProcessFactory)
        {
            _errorReportingProcessFactory = errorReportingProcessFactory;
        }

        public void Report(ErrorReportData errorReportData)
        {
            // Checked here because the context constructor guards against a null location and
            // would throw instead.
            if (errorReportData.PackageInfo.InstallInfo.LogFileLocation == null)
            {
                return;
            }

            var errorReportingContext = new ErrorReportingContext(errorReportData);
            _errorReportingProcessFactory.Create().Run(errorReportingContext, (returnCode, restartAllowed) =>
            {
            });
        }
    }
}
