/*
 * Shared boot scan contract that starts an analysis, cancels it, or polls its status.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IBootScanServiceBase
	{
		DefaultResponse Analyze(BootScanAnalyzeArgs args);

		DefaultResponse Cancel();

		BootScanGetStatusResponse GetStatus();
	}
}
