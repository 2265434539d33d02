/*
 * Free-space wiper variant of the choose page. Its enum name makes the base class resolve
 * "FreeSpaceWiperChooseViewModel".
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public class FreeSpaceShredderChoose : DataShredderChoose
    {
        protected override string FeatureName
        {
            get { return ShreddingFeature.FreeSpaceWiper.ToString(); }
        }

        public FreeSpaceShredderChoose()
        {
        }
    }
}
