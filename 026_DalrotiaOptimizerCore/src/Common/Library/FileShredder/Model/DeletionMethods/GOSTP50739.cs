/*
 * Defines a two-pass scheme: a 0x00 pattern followed by one random pass.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethods
{

    public class GOSTP50739 : DeletionMethod
    {
        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                var pass = new[]{

                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x00}),
                                    new DeletionMethodPass(WriteRandom, null),

                                    };
                return pass;
            }
        }

        public override int MethodPasses
        {
            // This constructs the two-element array just to return its length.
            get { return this.AllPasses.Length; }
        }

        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.Russian_GOST_P50739_95__2_Passes; }
        }

    }
}
