/*
 * Deletion method reported as ShredderMethods.Schneier with seven passes: one 0xFF byte, one zero
 * byte, then five random passes.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using Dalrotia.PrivacyPal.Core.Contracts;

    // ------------------------------------------------------------------
    public class Schneier : DeletionMethod
    {
        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.Schneier; }
        }

        public override int MethodPasses
        {
            // Builds a new pass array on each read and returns its length, 7.
            get { return this.AllPasses.Length; }
        }

        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                // Neither constant pass needs a generator while the list is built, so no generator
                // is registered here, unlike the methods that use a random constant byte.
                return new DeletionMethodPass[]
                           {
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xFF}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[1]),
                               new DeletionMethodPass(WriteRandom), new DeletionMethodPass(WriteRandom),
                               new DeletionMethodPass(WriteRandom), new DeletionMethodPass(WriteRandom),
                               new DeletionMethodPass(WriteRandom)
                           };
            }
        }
    }
}
