/*
 * Defragmenter contract for start, cancel, status and statistics. Start and Cancel each take their
 * own argument type, and RunWinDefragTrim takes separate trim arguments.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IDefragmenterServiceBase
    {
        DefragmenterGetStatusResponse GetStatus();

        DefaultResponse Start(StartDefragmenterArgs args);

        DefaultResponse Cancel(CancelDefragmenterArgs args);

        DefragmenterGetStatisticsResponse GetStatistics();

        DefaultResponse RunWinDefragTrim(TrimDefragmenterArgs args);
    }
}
