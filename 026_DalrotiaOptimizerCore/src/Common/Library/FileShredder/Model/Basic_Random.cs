/*
 * Defines the single-pass random overwrite: one DeletionMethodPass that fills each buffer from the
 * generator handed to OverwriteWithPasses. The factory classes it as SafetyMode.Basic.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model
{
    public class Basic_Random : DeletionMethod
    {
        #region Public Methods

        public override ShredderMethods ShredderMethod
        {
            get { return ShredderMethods.Basic_Random_1_Pass; }
        }

        public override int MethodPasses
        {
            get { return AllPasses.Length; }
        }

        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                // A new array is built on every read, and MethodPasses counts it, giving 1.
                DeletionMethodPass[] res = 
                        {
                            new DeletionMethodPass(WriteRandom, null)
                        };
                return res;
            }
        }
        #endregion Public Methods
    }
}
