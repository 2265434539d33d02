/*
 * Deletion method reported as ShredderMethods.DoD3P with three passes: one zero byte, one 0xFF
 * byte, then random data.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using Dalrotia.PrivacyPal.Core.Contracts;

    // ------------------------------------------------------------------
    public class DoDMethod3P : DeletionMethod
    {
        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.DoD3P; }
        }

        public override int MethodPasses
        {
            // Builds a fresh pass array on each read just to count it, giving 3.
            get { return this.AllPasses.Length; }
        }

        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                // new byte[1] holds a single 0x00, which makes the zero pass.
                return new DeletionMethodPass[]
                           {
                               new DeletionMethodPass(WriteConstantBuffer, new byte[1]),
                               new DeletionMethodPass(WriteConstantBuffer, new byte[] {0xFF}),
                               new DeletionMethodPass(WriteRandom)
                           };
            }
        }
    }
}
