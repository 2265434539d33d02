/*
 * Ties the shared shredder choose screen to the partition feature by overriding Feature.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class PartitionShredderChooseViewModel : DataShredderChooseViewModel
    {
        protected override ShreddingFeature Feature => ShreddingFeature.partition;
    }
}
