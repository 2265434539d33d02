/*
 * Deletion method reported as ShredderMethods.GOST with two passes: a single zero byte followed by
 * random data.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using Dalrotia.PrivacyPal.Core.Contracts;

    // ------------------------------------------------------------------
    public class GOSTP50739 : DeletionMethod
    {
        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.GOST; }
        }

        public override int MethodPasses
        {
            // Each read builds a new pass array and returns its length, 2.
            get { return this.AllPasses.Length; }
        }

        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                // No generator setup happens here, unlike the methods that draw a constant random
                // byte.
                return new DeletionMethodPass[]
                           {
                               new DeletionMethodPass(WriteConstantBuffer, new byte[1]),
                               new DeletionMethodPass(WriteRandom)
                           };
            }
        }
    }
}
