/*
 * Builds the 13-pass overwrite scheme that the file shredder reports as
 * BeyondDoD_3_7_3__13_Passes. Each read of AllPasses makes sure the shared PseudoRNDMGenManager
 * singleton has a selected generator, draws one number from it and builds a new array of random
 * and constant-byte passes. MethodPasses reads AllPasses, so asking for the count also uses up a
 * random number and allocates a new array.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.DeletionMethods
{
    /// <summary>
    /// Class BeyondDoD_3_7_3.
    /// </summary>
    public class BeyondDoD_3_7_3 : DeletionMethod
    {
        /// <summary>
        /// Gets the shredder method.
        /// </summary>
        /// <value>The shredder method.</value>
        public override ShredderMethods ShredderMethod
        {
            get
            {
                return ShredderMethods.BeyondDoD_3_7_3__13_Passes;
            }
        }

        /// <summary>
        /// Gets the method passes.
        /// </summary>
        /// <value>The method passes.</value>
        public override int MethodPasses { get { return AllPasses.Length; } }

        /// <summary>
        /// Gets all passes.
        /// </summary>
        /// <value>All passes.</value>
        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                // The Next() call below needs a selected generator. When none is selected, a
                // crypto-based generator is registered in its place.
                if (PseudoRNDMGenManager.Instance.GetSelectedRNDMGen() == null)
                {
                    PseudoRNDMGen pseudoRNDMGen = new RNGCryptoNumberGen();
                    PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(pseudoRNDMGen, true);
                }

                if (PseudoRNDMGenManager.Instance.SelectedPsRNDMGenGuid == new Guid("00000000-0000-0000-0000-000000000000"))
                {
                    PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new RNGCryptoNumberGen(), true);
                }

                // One value is drawn per read of AllPasses and only bits 8 to 15 are used. For
                // example, 0x1234 gives (0x1234 >> 8) & 0xff = 0x12, so pass 7 fills the target
                // with 0x12 bytes.
                var pseudoRandomValue = PseudoRNDMGenManager.Instance.GetSelectedRNDMGen().Next();

                // The order is three random passes, then 0x00, 0xff, random, the drawn byte, 0x00,
                // 0xff, and four more random passes. Because the array is rebuilt on every read,
                // pass 7's byte can differ between two reads.
                return new[]
                       {
                           new DeletionMethodPass(WriteRandom),
                           new DeletionMethodPass(WriteRandom),
                           new DeletionMethodPass(WriteRandom),
                           new DeletionMethodPass(WriteConstantBuffer, new byte[] { 0x00 }),
                           new DeletionMethodPass(WriteConstantBuffer, new byte[] { 0xff }),
                           new DeletionMethodPass(WriteRandom),
                           new DeletionMethodPass(WriteConstantBuffer, new[] { (byte)((pseudoRandomValue >> 8) & 0xff) }),
                           new DeletionMethodPass(WriteConstantBuffer, new byte[] { 0x00 }),
                           new DeletionMethodPass(WriteConstantBuffer, new byte[] { 0xff }),
                           new DeletionMethodPass(WriteRandom),
                           new DeletionMethodPass(WriteRandom),
                           new DeletionMethodPass(WriteRandom),
                           new DeletionMethodPass(WriteRandom)
                       };
            }
        }
    }
}
