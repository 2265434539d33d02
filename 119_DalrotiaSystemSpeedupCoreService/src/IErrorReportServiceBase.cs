/*
 * Contract that creates an error report from arguments and sends reports.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IErrorReportServiceBase
    {
        DefaultResponse CreateReport(ErrorReportCreateArgs args);

        DefaultResponse SendReports();
    }
}
