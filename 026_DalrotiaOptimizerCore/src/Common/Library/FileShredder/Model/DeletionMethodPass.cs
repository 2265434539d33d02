/*
 * Pairs a buffer-filling function with an optional value for one overwrite pass.
 * DeletionMethod.OverwriteWithPasses calls Execute to refill its buffer each time the buffer has
 * been written out.
 */
using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators;
using System;

namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model
{
    public class DeletionMethodPass
    {
        #region Fields
        public DeletionMethodPass(DeletionMethodPassFunc func, object passValue)
        {
            this.Function = func;
            this.PassValue = passValue;
        }

        public DeletionMethodPassFunc Function { get; set; }
        public object PassValue { get; set; }
        #endregion Fields

        #region Public Methods
        /// <summary>
        /// A null PassValue makes the function receive the caller's generator instead. For example,
        /// Basic_Random's pass (WriteRandom, null) draws from the generator given to
        /// OverwriteWithPasses, while a WriteConstantBuffer pass must carry a byte[] here.
        /// </summary>
        public void Execute(byte[] buffer, PseudoRNDMGen psRNDMGen)
        {
            this.Function(buffer, this.PassValue == null ? psRNDMGen : this.PassValue);
        }

        #endregion Public Methods
    }

    #region Delegates

    /// <summary>
    /// Delegate DeletionMethodPassFunc
    /// </summary>
    /// <param name="buffer">The buffer.</param>
    /// <param name="value">The value represents which value overwrites buffer.</param>
    public delegate void DeletionMethodPassFunc(byte[] buffer, object value);
    #endregion Delegates
}
