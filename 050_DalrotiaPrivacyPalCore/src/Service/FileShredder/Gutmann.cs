/*
 * Deletion method reported as ShredderMethods.Gutmann with a 35-pass overwrite list. The list
 * opens and closes with four random passes each, and between them it writes 27 fixed patterns of
 * one or three bytes. No random generator is set up here, because no pass needs a byte drawn while
 * the list is built.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using Dalrotia.PrivacyPal.Core.Contracts;

    // ------------------------------------------------------------------
    public class Gutmann : DeletionMethod
    {
        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.Gutmann; }
        }

        public override int MethodPasses
        {
            // Builds the full 35-entry array on every read and returns its length, so each call
            // allocates a new array.
            get { return this.AllPasses.Length; }
        }

        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                // The passes run in this order: 4 random; 0x55 and 0xAA; the three-byte group 92
                // 49 24 in its three rotations, each shifted by one byte; 0x00; the fifteen single
                // bytes 0x11 through 0xFF in steps of 0x11, which repeats 0x55 and 0xAA; the same
                // three rotations again; the three rotations of 6D B6 DB; then 4 random. The count
                // is 4+2+3+1+15+3+3+4 = 35. Adding or removing an entry also changes MethodPasses,
                // because that value is derived from this array's length.
                return new DeletionMethodPass[]
                           {
                               new DeletionMethodPass(WriteRandom), new DeletionMethodPass(WriteRandom),
                               new DeletionMethodPass(WriteRandom), new DeletionMethodPass(WriteRandom),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x55}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xAA}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x92, 0x49, 0x24}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x49, 0x24, 0x92}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x24, 0x92, 0x49}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[1]),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x11}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x22}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x33}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x44}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x55}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x66}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x77}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x88}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x99}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xAA}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xBB}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xCC}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xDD}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xEE}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xFF}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x92, 0x49, 0x24}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x49, 0x24, 0x92}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x24, 0x92, 0x49}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0x6D, 0xB6, 0xDB}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xB6, 0xDB, 0x6D}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xDB, 0x6D, 0xB6}),
                               new DeletionMethodPass(WriteRandom), new DeletionMethodPass(WriteRandom),
                               new DeletionMethodPass(WriteRandom), new DeletionMethodPass(WriteRandom)
                           };
            }
        }
    }
}
