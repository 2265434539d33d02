/*
 * Free-space wiper variant of the result page. Its enum name makes the base class resolve
 * "FreeSpaceWiperResultViewModel".
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public class FreeSpaceShredderResult : DataShredderResult
    {
        protected override string FeatureName
        {
            get { return ShreddingFeature.FreeSpaceWiper.ToString(); }
        }

        public FreeSpaceShredderResult()
        {
        }
    }
}
