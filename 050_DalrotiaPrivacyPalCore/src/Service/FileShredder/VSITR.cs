/*
 * Deletion method reported as ShredderMethods.Vsitr with seven fixed passes and no random data:
 * zero and 0xFF alternate three times, then 0xAA finishes.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using Dalrotia.PrivacyPal.Core.Contracts;

    // ------------------------------------------------------------------
    public class VSITR : DeletionMethod
    {
        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.Vsitr; }
        }

        public override int MethodPasses
        {
            // The value is derived from the array length, so it stays 7 as long as the list below
            // has seven entries.
            get { return this.AllPasses.Length; }
        }

        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                // Every pass is a one-byte constant; new byte[1] is 0x00, so the order is 00, FF,
                // 00, FF, 00, FF, AA.
                return new DeletionMethodPass[]
                           {
                               new DeletionMethodPass(WriteConstantBuffer, new byte[1]),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xFF}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[1]),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xFF}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[1]),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xFF}),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xAA})
                           };
            }
        }
    }
}
