/*
 * Deletion method reported as ShredderMethods.NavsoMfm with three passes: the byte 0x01, the four
 * bytes of int.MaxValue, and random data.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using System;
    using Dalrotia.PrivacyPal.Core.Contracts;

    // ------------------------------------------------------------------
    public class NAVSO_P_5239_26_MFM : DeletionMethod
    {
        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.NavsoMfm; }
        }

        public override int MethodPasses
        {
            get { return this.AllPasses.Length; }
        }

        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                byte temp1 = 0x01;
                int temp2 = int.MaxValue;

                // BitConverter.GetBytes follows the machine's byte order, so int.MaxValue gives FF
                // FF FF 7F on little-endian hardware and 7F FF FF FF on big-endian hardware.
                return new DeletionMethodPass[]
                           {
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {temp1}),
                               new DeletionMethodPass(WriteConstantBuffer, BitConverter.GetBytes(temp2)),
                               new DeletionMethodPass(WriteRandom)
                           };
            }
        }
    }
}
