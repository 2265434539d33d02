/*
 * Defines a three-pass scheme: a single 0x01 byte, then a four-byte fixed pattern, then one random
 * pass.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethods
{
    using System;

    public class NAVSO_P_5239_26_MFM : DeletionMethod
    {
        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                byte onesPass = 0x01;
                // Despite its name, this value is fixed. BitConverter.GetBytes(int.MaxValue) gives
                // four bytes in machine byte order, which on little-endian hardware is FF FF FF
                // 7F.
                int randomPass = int.MaxValue;
                var pass = new[]{
                                    new DeletionMethodPass(WriteConstantBuffer, new []{onesPass}),
                                    new DeletionMethodPass(WriteConstantBuffer, BitConverter.GetBytes(randomPass)),
                                    new DeletionMethodPass(WriteRandom, null)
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
            get { return ShredderMethods.NAVSO_P_5239_26_MFM__3_Passes; }
        }
    }
}
