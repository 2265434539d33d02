/*
 * Response carrying three integer scores for disk, performance and privacy, with no range enforced
 * here.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class StatisticsGetScoresResponse : DefaultResponse
    {
        public int Disk { get; set; }
        public int Performance { get; set; }
        public int Privacy { get; set; }
    }
}
