/*
 * Error report contract: create one report from arguments, and send reports with no arguments.
 */
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IErrorReportServiceBase
    {
        DefaultResponse CreateReport(ErrorReportCreateArgs args);

        DefaultResponse SendReports();
    }
}
