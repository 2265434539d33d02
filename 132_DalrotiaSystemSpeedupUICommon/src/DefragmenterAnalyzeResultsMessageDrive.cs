/*
 * Carries one drive letter with its fragmentation figure, without any logic or validation.
 */
namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class DefragmenterAnalyzeResultsMessageDrive
    {
        public char Letter { get; set; }
        public float Fragmentation { get; set; }
    }
}
