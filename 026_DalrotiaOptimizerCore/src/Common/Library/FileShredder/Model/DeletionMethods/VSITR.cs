/*
 * Defines a seven-pass scheme made of fixed patterns only. It alternates 0x00 and 0xFF three times
 * and ends with 0xAA.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethods
{
  
    public class VSITR : DeletionMethod
    {
        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                // Passes 1, 3 and 5 write 0x00 and passes 2, 4 and 6 write 0xFF. Pass 7 writes
                // 0xAA, for a total of seven. No pass is random, so each read gives the same
                // sequence.
                var pass = new[]{
                         
                          new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x00}),
                          new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xFF}),
                          new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x00}),
                          new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xFF}),
                          new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x00}),
                          new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xFF}),
                          new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xAA}),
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
            get { return ShredderMethods.German_VSITR__7_Passes; }
        }

    }
}
