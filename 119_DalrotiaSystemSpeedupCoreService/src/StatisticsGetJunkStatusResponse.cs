/*
 * Response pairing an issue count with a size, both 64-bit so that large totals fit.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class StatisticsGetJunkStatusResponse : DefaultResponse
    {
        public long Issues { get; set; }
        public long Size { get; set; }
    }
}
