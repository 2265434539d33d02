/*
 * Defragmenter contract: the start, cancel and trim calls each take their own argument type, while
 * status and statistics are read back as typed responses.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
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
