/*
 * Main screen of the partition shredder. Its constructor sets Name to the string form of
 * ShreddingFeature.partition.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class PartitionShredderMainViewModel : DataShredderMainBaseViewModel
    {
        public PartitionShredderMainViewModel()
        {
            Name = ShreddingFeature.partition.ToString();
        }
    }
}
