/*
 * Deletion method reported as ShredderMethods.NavsoRll with three passes: the byte 0x01, its
 * bitwise complement, and random data.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using Dalrotia.PrivacyPal.Core.Contracts;

    // ------------------------------------------------------------------
    public class NAVSO_P_5239_26_RLL : DeletionMethod
    {
        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.NavsoRll; }
        }

        public override int MethodPasses
        {
            // The array is built afresh on each read; the count is 3.
            get { return this.AllPasses.Length; }
        }

        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                byte temp = 0x01;

                // ~temp promotes 0x01 to int and yields -2; the byte cast keeps the low eight
                // bits, which gives 0xFE.
                return new DeletionMethodPass[]
                           {
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {temp}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {(byte) ~temp}),
                               new DeletionMethodPass(WriteRandom)
                           };
            }
        }
    }
}
