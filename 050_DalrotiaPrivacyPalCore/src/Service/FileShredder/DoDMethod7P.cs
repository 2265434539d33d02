/*
 * Deletion method reported as ShredderMethods.DoD7P with seven passes: zero, 0xFF, random, a
 * single random byte, zero, 0xFF and random again. The first three and the last three passes
 * repeat the same sequence around the random-byte pass.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using Dalrotia.PrivacyPal.Core.Contracts;

    // ------------------------------------------------------------------
    public class DoDMethod7P : DeletionMethod
    {
        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.DoD7P; }
        }

        public override int MethodPasses
        {
            // Counting builds the whole list, so each read also draws a random byte; the result is
            // 7.
            get { return this.AllPasses.Length; }
        }

        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                // Only a null selection is handled here, unlike the Guid check in BeyondDoD_3_7_3;
                // a new RNGCryptoNumberGen is registered before the Next call below.
                if (PseudoRNDMGenManager.Instance.GetSelectedRNDMGen() == null)
                {
                    PseudoRNDMGen RNGenerator = (PseudoRNDMGen)new RNGCryptoNumberGen();
                    PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(RNGenerator, true);
                }
                byte temp = (byte)PseudoRNDMGenManager.Instance.GetSelectedRNDMGen().Next();

                return new DeletionMethodPass[]
                           {
                               new DeletionMethodPass(WriteConstantBuffer, new byte[1]),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xFF}),
                               new DeletionMethodPass(WriteRandom),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {temp}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[1]),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xFF}),
                               new DeletionMethodPass(WriteRandom)
                           };
            }
        }
    }
}
