/*
 * Pairs a drive letter with a fragmentation figure; setters accept any value unchecked.
 */
namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class StartDefragmenterOptimizeMessageDrive
    {
        public char Letter { get; set; }
        public float Fragmentation { get; set; }
    }
}
