/*
 * Defines a one-pass shredding method whose only pass fills the buffer with WriteRandom and no
 * fixed value, so the pass uses the random generator it is given.
 */
namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model
{
    public class Basic_Random : DeletionMethod
    {
        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.Basic_Random_1_Pass; }
        }

        public override int MethodPasses
        {
            // Counts a freshly built pass array, so the result is 1.
            get { return this.AllPasses.Length; }
        }

        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                return new DeletionMethodPass[] { new DeletionMethodPass(WriteRandom, null) };
            }
        }

    }
}
