/*
 * Represents the choice of no overwrite: no passes and a pass count of zero.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethods
{
    using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model;

    public class NoneDeletionMethod : DeletionMethod
    {
        public override DeletionMethodPass[] AllPasses
        {
            get { return new DeletionMethodPass[]{}; }
        }

        public override int MethodPasses
        {
            // The count is returned directly instead of building the empty array, and it matches
            // that array's length.
            get { return 0; }
        }

        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.None; }
        }


       
    }
}
