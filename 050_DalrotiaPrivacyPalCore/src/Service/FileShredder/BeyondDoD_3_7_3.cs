/*
 * Deletion method reported as ShredderMethods.Ecard with a thirteen-pass overwrite list. The list
 * holds eight random passes, two zero-byte passes, two 0xFF passes and one pass with a single
 * random byte drawn when the list is built. Before drawing that byte, it makes sure the generator
 * manager has a generator to call.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using System;
    using System.Security.Cryptography;
    using Dalrotia.PrivacyPal.Core.Contracts;

    // ------------------------------------------------------------------
    public class BeyondDoD_3_7_3 : DeletionMethod
    {
        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.Ecard; }
        }

        public override int MethodPasses
        {
            // Counts by building the full pass list, so each read also draws a random byte; the
            // result is 13.
            get { return this.AllPasses.Length; }
        }

        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                // Both checks guard the Next call below against a null selection or an empty
                // selection Guid, registering a new RNGCryptoNumberGen in either case.
                if (PseudoRNDMGenManager.Instance.GetSelectedRNDMGen() == null)
                {
                    PseudoRNDMGen RNGenerator = (PseudoRNDMGen)new RNGCryptoNumberGen();
                    PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(RNGenerator, true);
                }
                if (PseudoRNDMGenManager.Instance.SelectedPsRNDMGenGuid == Guid.Empty)
                    PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new RNGCryptoNumberGen(), true);

                // Next yields 0 to 255, so the cast keeps the value; a new byte is drawn on every
                // read of AllPasses.
                byte temp = (byte)PseudoRNDMGenManager.Instance.GetSelectedRNDMGen().Next();

                return new DeletionMethodPass[]
                           {
                               new DeletionMethodPass(WriteRandom), new DeletionMethodPass(WriteRandom),
                               new DeletionMethodPass(WriteRandom), new DeletionMethodPass(WriteConstantBuffer, new byte[1]),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xFF}), new DeletionMethodPass(WriteRandom),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {temp}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[1]),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xFF}), new DeletionMethodPass(WriteRandom),
                               new DeletionMethodPass(WriteRandom), new DeletionMethodPass(WriteRandom),
                               new DeletionMethodPass(WriteRandom)
                           };
            }
        }
    }
}
