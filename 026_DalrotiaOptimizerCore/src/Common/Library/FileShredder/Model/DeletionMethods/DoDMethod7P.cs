/*
 * Defines a seven-pass scheme: 0x00, 0xFF, random, then a byte taken from a random number, then
 * 0x00, 0xFF and random again. It draws one number per read of AllPasses from the shared generator
 * manager.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethods
{
    using Model.PseudoRandomGenerators;



    public class DoDMethod7P : DeletionMethod
    {
        public override DeletionMethodPass[] AllPasses
        {
            get
            {

                PseudoRNDMGen pseudoRNDMGen;


                // A cryptographic generator is registered only when the manager reports no
                // selected generator. PseudoRNDMGen.Next reads from the selected generator, so the
                // draw below needs one.
                if (null == PseudoRNDMGenManager.Instance.GetSelectedRNDMGen())
                {
                   pseudoRNDMGen = new RNGCryptoNumberGen();
                   PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(pseudoRNDMGen, true);
                }
                var pseudoRndmGenInstance = PseudoRNDMGenManager.Instance.GetSelectedRNDMGen();
                // The fourth pass uses bits 8–15 of this number as its single pattern byte, masked
                // to 0..255 before the cast.
                int selectedNumber = pseudoRndmGenInstance.Next();
                var pass = new[]{

                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x00}),
                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xff}),
                                    new DeletionMethodPass(WriteRandom, null),
                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{(byte) ( (selectedNumber >> 8 ) & 0xff )}),
                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x00}),
                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xff}),
                                    new DeletionMethodPass(WriteRandom, null),
                                    
                                    };

                return pass;
            }
        }

        public override int MethodPasses
        {
            // Reading the count builds all seven passes and so also draws a number from the
            // generator.
            get { return this.AllPasses.Length; }
        }

        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.US_DoD_522022_M_ECE__7_Passes; }
        }

    }
}
