namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.DeletionMethods
{
    /// <summary>
    /// Class DoDMethod3P.
    /// </summary>
    public class DoDMethod3P : DeletionMethod
    {
        /// <summary>
        /// Gets the shredder method.
        /// </summary>
        /// <value>The shredder method.</value>
        public override ShredderMethods ShredderMethod
        {
            get
            {
                return ShredderMethods.US_DoD_522022_M_E__3_Passes;
            }
        }

        /// <summary>
        /// Gets the method passes.
        /// </summary>
        /// <value>The method passes.</value>
        public override int MethodPasses { get { return AllPasses.Length; } }

        /// <summary>
        /// Gets all passes.
        /// </summary>
        /// <value>All passes.</value>
        public override DeletionMethodPass[] AllPasses
        {
            get
            {
                return new[]
                       {
                           new DeletionMethodPass(WriteConstantBuffer, new byte[] { 0x00 }),
                           new DeletionMethodPass(WriteConstantBuffer, new byte[] { 0xff }),
                           new DeletionMethodPass(WriteRandom)
                       };
            }
        }
    }
}
