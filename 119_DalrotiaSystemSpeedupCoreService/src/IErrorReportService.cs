/*
 * Error report contract with a create call and a send call, whose arguments carry the Delayed
 * flag.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region Usings.

    using Infrastructure.Communication.Interface;

    #endregion

    public interface IErrorReportService
    {
        DefaultResponse CreateReport(ErrorReportCreateArgs args);
        DefaultResponse SendReports(ErrorReportSendArgs args);
    }
}
