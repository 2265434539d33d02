/*
 * Creates error reports from ErrorReportCreateArgs, and sends the reports.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface IErrorReportService
    {
        DefaultResponse CreateReport(ErrorReportCreateArgs args);

        DefaultResponse SendReports();
    }
}
