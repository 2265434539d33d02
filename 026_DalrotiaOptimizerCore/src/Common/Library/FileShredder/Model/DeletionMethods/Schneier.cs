/*
 * Defines a seven-pass scheme: 0xFF, then 0x00, then five random passes. It draws nothing from the
 * generator manager.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethods
{

    public class Schneier : DeletionMethod
    {
        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                // Two fixed passes plus five random ones give the seven passes that the enum value
                // below names.
                var pass = new[]
                            {
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0xFF}),  
                                new DeletionMethodPass(WriteConstantBuffer, new byte[]{0x00}),  
                                new DeletionMethodPass(WriteRandom, null),
                                new DeletionMethodPass(WriteRandom, null),
                                new DeletionMethodPass(WriteRandom, null),
                                new DeletionMethodPass(WriteRandom, null),
                                new DeletionMethodPass(WriteRandom, null),

                             };
             
                return pass;
            }
        }

        public override int MethodPasses
        {
            // This builds the array on every call only to count its seven entries.
            get { return this.AllPasses.Length; }
        }

        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.Schneier__7_Passes; }
        }
    }
}
