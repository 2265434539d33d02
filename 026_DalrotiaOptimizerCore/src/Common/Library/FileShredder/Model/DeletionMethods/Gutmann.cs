/*
 * Defines a 35-pass overwrite scheme. It opens and closes with four random passes each, and the 27
 * passes in between write fixed patterns of one or three bytes. It does not touch the generator
 * manager.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethods
{

    public class Gutmann : DeletionMethod
    {
        public override DeletionMethodPass[] AllPasses
        {
            get  
            {
                // Passes 5 and 6 use 0x55 and 0xAA, which are bitwise complements. Passes 7–9 and
                // 26–28 are the same three rotations of the sequence 0x92 0x49 0x24. Passes 10–25
                // step from 0x00 to 0xFF in increments of 0x11, giving sixteen single-byte
                // patterns. Passes 29–31 are rotations of 0x6d 0xb6 0xdb, and each of those bytes
                // is the complement of the matching byte in 26–28: 0x92 goes to 0x6d, 0x49 to
                // 0xb6, and 0x24 to 0xdb. Adding the 4 + 4 random passes gives 4 + 27 + 4 = 35
                // entries.
                var pass = new[]  
                            {
                                new DeletionMethodPass(WriteRandom, null), // 1 - 4 random
                                new DeletionMethodPass(WriteRandom, null),
                                new DeletionMethodPass(WriteRandom, null),
                                new DeletionMethodPass(WriteRandom, null),
                                
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x55}), // 5
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xAA}), // 6
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x92, 0x49, 0x24}), // 7
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x49, 0x24, 0x92}), // 8
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x24, 0x92, 0x49}), // 9
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x00}), // 10
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x11}), // 11
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x22}), // 12
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x33}), // 13
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x44}),  
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x55}),  
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x66}),  
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x77}),
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x88}),
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x99}),
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xAA}),
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xBB}),
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xCC}),
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xDD}),
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xEE}),
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xFF}), // 25
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x92, 0x49, 0x24}), // 26
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x49, 0x24, 0x92}), // 27
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x24, 0x92, 0x49}), // 28
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x6d, 0xb6, 0xdb}), // 29
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xb6, 0xdb, 0x6d}), // 30
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xdb, 0x6d, 0xb6}),  //31
                                new DeletionMethodPass(WriteRandom, null),
                                new DeletionMethodPass(WriteRandom, null),
                                new DeletionMethodPass(WriteRandom, null),
                                new DeletionMethodPass(WriteRandom, null), // 35
                             };

                return pass;
            }
        }

        public override int MethodPasses
        {
            // The count comes from building the full 35-entry array, so it stays in step with the
            // list above whenever passes are added or removed.
            get { return this.AllPasses.Length; }
        }

        public override ShredderMethods ShredderMethod
        {
            // The enum value's name states 35 passes; keep it consistent with the array if the
            // list changes.
            get { return ShredderMethods.Gutmann__35_Passes; }
        }

    }
}
