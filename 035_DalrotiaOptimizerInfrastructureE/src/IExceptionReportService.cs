/*
 * Declares one operation that creates a report from an identifier and a details text.
 */
namespace Dalrotia.Optimizer.Infrastructure.Exception
{
    public interface IExceptionReportService
    {
        void NewReport(string identifier, string details);
    }
}
