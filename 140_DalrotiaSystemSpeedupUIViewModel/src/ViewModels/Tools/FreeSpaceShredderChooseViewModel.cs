/*
 * Ties the shared shredder choose screen to the free-space feature by overriding Feature.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class FreeSpaceShredderChooseViewModel : DataShredderChooseViewModel
    {
        protected override ShreddingFeature Feature => ShreddingFeature.freespace;
    }
}
