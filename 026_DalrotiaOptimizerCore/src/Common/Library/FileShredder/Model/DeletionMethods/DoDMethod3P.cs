/*
 * Defines a three-pass scheme: a 0x00 pattern, then a 0xFF pattern, then one random pass. It draws
 * nothing from the generator manager.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethods
{

    public class DoDMethod3P : DeletionMethod
    {
        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                var pass = new[]{

                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x00}),
                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xff}),
                                    new DeletionMethodPass(WriteRandom, null),

                                    };
                return pass;
            }
        }

        public override int MethodPasses
        {
            // This builds a fresh three-element array on every read, only to count it.
            get { return this.AllPasses.Length; }
        }

        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.US_DoD_522022_M_E__3_Passes; }
        }

    }
}
