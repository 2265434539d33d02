/*
 * Main screen of the free-space shredder. Its constructor sets Name to the string form of
 * ShreddingFeature.freespace.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class FreeSpaceShredderMainViewModel : DataShredderMainBaseViewModel
    {
        public FreeSpaceShredderMainViewModel()
        {
            Name = ShreddingFeature.freespace.ToString();
        }
    }
}
