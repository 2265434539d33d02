/*
 * Defines a three-pass scheme: a 0x01 pattern, its bitwise complement, and then one random pass.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethods
{

    public class NAVSO_P_5239_26_RLL : DeletionMethod
    {
        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                byte onesPass = 0x01;
                // The second pattern is ~onesPass. The ~ operator promotes the byte to int, giving
                // 0xFFFFFFFE, and the cast back to byte keeps 0xFE.
                var pass = new[]{

                                    new DeletionMethodPass(WriteConstantBuffer, new byte[]{onesPass}),
                                    new DeletionMethodPass(WriteConstantBuffer, new []{(byte) ~onesPass}),
                                    new DeletionMethodPass(WriteRandom, null),

                                    };

                return pass;
            }
        }

        public override int MethodPasses
        {
            get { return this.AllPasses.Length; }
        }

        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.NAVSO_P_5239_26_RLL__3_Passes; }
        }
    }
}
