/*
 * Deletion method reported as ShredderMethods.None that performs no overwrite passes.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using Dalrotia.PrivacyPal.Core.Contracts;

    // ------------------------------------------------------------------
    public class NoneDeletionMethod : DeletionMethod
    {
        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.None; }
        }

        public override DeletionMethodPass[] AllPasses
        {
            get { return new DeletionMethodPass[0]; }
        }

        public override int MethodPasses
        {
            // Returns 0 directly instead of counting AllPasses, which would give the same value
            // from its empty array.
            get { return 0; }
        }
    }
}
