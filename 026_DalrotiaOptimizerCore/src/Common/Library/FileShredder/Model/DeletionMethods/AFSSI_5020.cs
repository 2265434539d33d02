/*
 * Defines a three-pass overwrite scheme. The first two passes write the fixed patterns 0x00 and
 * 0x01, and the third writes a single byte taken from the shared random generator. Each read of
 * AllPasses builds a new array and draws a new number.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethods
{
    using Model.PseudoRandomGenerators;

    public class AFSSI_5020 : DeletionMethod
    {
        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                PseudoRNDMGen pseudoRNDMGen;

                // Next() takes its bytes from the manager's selected generator, so a generator
                // must be in place before the draw; a cryptographic one is registered here when
                // the manager returns none.
                if (null == PseudoRNDMGenManager.Instance.GetSelectedRNDMGen())
                {
                    pseudoRNDMGen = new RNGCryptoNumberGen();
                    PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(pseudoRNDMGen, true);
                }
                
                if (PseudoRNDMGenManager.Instance.SelectedPsRNDMGenGuid == new System.Guid("00000000-0000-0000-0000-000000000000"))
                {
                    PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new RNGCryptoNumberGen(), true);
                }
                
                // Next() returns 0..255, so masking with 0xff leaves the value unchanged; for
                // example, 200 becomes pattern 0xC8.
                int selectedNumber = PseudoRNDMGenManager.Instance.GetSelectedRNDMGen().Next();

                var pass = new[]{

                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x00}),
                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x01}),
                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{(byte) ( selectedNumber & 0xff )}), 

                                    };
                return pass;
            }
        }

        public override int MethodPasses
        {
            // This rebuilds the whole pass list, so reading the count also draws a random number.
            get { return this.AllPasses.Length; }
        }

        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.AFSSI_5020__3_Passes; }
        }

    }
}
