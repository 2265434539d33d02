// The contract the host's ExceptionReportService implements (missing from the first commit; Optimizer's 035 has its own).
namespace Dalrotia.GameBooster.Infrastructure.Exception
{
    public interface IExceptionReportService
    {
        void NewReport(string identifier, string details);
    }
}
