/*
 * Partition wiper variant of the progress page. Its enum name makes the base class resolve
 * "PartitionWiperProgressViewModel".
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    public class PartitionShredderProgress : DataShredderProgress
    {
        protected override string FeatureName
        {
            get { return ShreddingFeature.PartitionWiper.ToString(); }
        }

        public PartitionShredderProgress()
        {
        }
    }
}
