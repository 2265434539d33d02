/*
 * Ties the shared shredder progress screen to the free-space feature by overriding Feature.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class FreeSpaceShredderProgressViewModel : DataShredderProgressViewModel
    {
        protected override ShreddingFeature Feature => ShreddingFeature.freespace;
    }
}
