/*
 * Defines a thirteen-pass overwrite scheme that mixes random passes with fixed 0x00 and 0xFF
 * patterns. One pass uses a byte taken from a number drawn from the shared generator manager. A
 * generator is registered with the manager first, when needed, because the draw depends on there
 * being a selected one. Every read of AllPasses repeats that check and the draw, and returns a
 * freshly built array.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethods
{

    public class BeyondDoD_3_7_3 : DeletionMethod
    {
        public override DeletionMethodPass[] AllPasses
        {
            get
            {

                // The manager is a process-wide singleton, so a generator registered here is also
                // what the other deletion methods and PseudoRNDMGen.Next see afterwards.
                var pseudoRndmGen = Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators.PseudoRNDMGenManager.Instance;
                
                // Without a selected generator, the call to GetSelectedRNDMGen below would hand
                // back null and the Next() call would throw.
                if (null == pseudoRndmGen.GetSelectedRNDMGen())
                {
                    var rngCrypto = new Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators.RNGCryptoNumberGen();
                    pseudoRndmGen.RegisterPseudoRNDMGenerators(rngCrypto, true);
                }

                if (pseudoRndmGen.SelectedPsRNDMGenGuid == new System.Guid("00000000-0000-0000-0000-000000000000"))
                {
                    pseudoRndmGen.RegisterPseudoRNDMGenerators(new Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators.RNGCryptoNumberGen(), true);
                }
                
                var pseudoRNDMGenInstance = pseudoRndmGen.GetSelectedRNDMGen();
                // Next() itself asks the manager again for its selected generator, so the instance
                // fetched here only serves as the call target.
                int selectedNumber = pseudoRNDMGenInstance.Next();
                
                // The order is random ×3, then 0x00, 0xFF, random, then a byte built from bits
                // 8–15 of the drawn number, then 0x00, 0xFF, and random ×4, which makes 13 passes
                // in total.
                var pass = new[]{

                                    new DeletionMethodPass(WriteRandom, null),
                                    new DeletionMethodPass(WriteRandom, null),
                                    new DeletionMethodPass(WriteRandom, null),
                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x00}),
                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xff}),
                                    new DeletionMethodPass(WriteRandom, null),
                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{(byte) ( (selectedNumber >> 8) & 0xff )}),
                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x00}),
                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xff}),
                                    new DeletionMethodPass(WriteRandom, null),
                                    new DeletionMethodPass(WriteRandom, null),
                                    new DeletionMethodPass(WriteRandom, null),
                                    new DeletionMethodPass(WriteRandom, null),
             
                                    };

                return pass;
            }
        }

        public override int MethodPasses
        {
            // Counting rebuilds the array and draws a new number from the generator each time.
            get { return this.AllPasses.Length; }
        }

        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.BeyondDoD_3_7_3__13_Passes; }
        }

    }
}
