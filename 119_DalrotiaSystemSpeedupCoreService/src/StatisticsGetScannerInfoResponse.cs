/*
 * Response with the same two long fields, Issues and Size, as StatisticsGetJunkStatusResponse.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class StatisticsGetScannerInfoResponse : DefaultResponse
    {
        public long Issues { get; set; }
        public long Size { get; set; }
    }
}
