/*
 * Builds the 7-pass overwrite scheme that the shredder reports as US_DoD_522022_M_ECE__7_Passes.
 * Each read of AllPasses makes sure the shared generator manager has a selected generator, draws
 * one number and builds a new pass array. MethodPasses goes through AllPasses, so asking for the
 * count also draws a number.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.DeletionMethods
{
    /// <summary>
    /// Class DoDMethod7P.
    /// </summary>
    public class DoDMethod7P : DeletionMethod
    {
        /// <summary>
        /// Gets the shredder method.
        /// </summary>
        /// <value>The shredder method.</value>
        public override ShredderMethods ShredderMethod
        {
            get
            {
                return ShredderMethods.US_DoD_522022_M_ECE__7_Passes;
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
                // Without a selected generator the Next() call below could not run, so a
                // crypto-based generator is registered first.
                if (PseudoRNDMGenManager.Instance.GetSelectedRNDMGen() == null)
                {
                    PseudoRNDMGen pseudoRNDMGen = new RNGCryptoNumberGen();
                    PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(pseudoRNDMGen, true);
                }

                // Only bits 8 to 15 of this value are written. For example, 0xABCD gives (0xABCD
                // >> 8) & 0xff = 0xAB for pass 4.
                var pseudoRandomValue = PseudoRNDMGenManager.Instance.GetSelectedRNDMGen().Next();

                // The order is 0x00, 0xff, random, the drawn byte, 0x00, 0xff, random, which makes
                // seven entries.
                return new[]
                       {
                            new DeletionMethodPass(WriteConstantBuffer, new byte[] { 0x00 }),
                            new DeletionMethodPass(WriteConstantBuffer, new byte[] { 0xff }),
                            new DeletionMethodPass(WriteRandom),
                            new DeletionMethodPass(WriteConstantBuffer, new[] { (byte)((pseudoRandomValue >> 8) & 0xff) }),
                            new DeletionMethodPass(WriteConstantBuffer, new byte[] { 0x00 }),
                            new DeletionMethodPass(WriteConstantBuffer, new byte[] { 0xff }),
                            new DeletionMethodPass(WriteRandom)
                       };
            }
        }
    }
}
