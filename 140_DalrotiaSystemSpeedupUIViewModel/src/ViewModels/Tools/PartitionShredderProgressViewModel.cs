/*
 * Ties the shared shredder progress screen to the partition feature by overriding Feature.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class PartitionShredderProgressViewModel : DataShredderProgressViewModel
    {
        protected override ShreddingFeature Feature => ShreddingFeature.partition;
    }
}
