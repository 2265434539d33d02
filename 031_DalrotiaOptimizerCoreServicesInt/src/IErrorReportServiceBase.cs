/*
 * Creates an error report from the given arguments, and sends the reports.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IErrorReportServiceBase
	{
		DefaultResponse CreateReport(ErrorReportCreateArgs args);

		DefaultResponse SendReports();
	}
}
