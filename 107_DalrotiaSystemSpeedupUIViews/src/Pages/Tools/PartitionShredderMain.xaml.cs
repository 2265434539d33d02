/*
 * Partition shredder main page, inheriting DataShredderMain unchanged.
 */
namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public class PartitionShredderMain : DataShredderMain
    {
        public PartitionShredderMain()
        {
        }
    }
}
