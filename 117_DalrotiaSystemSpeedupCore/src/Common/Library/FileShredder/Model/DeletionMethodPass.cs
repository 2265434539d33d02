/*
 * Pairs a pass function with an optional fixed value and runs it on a buffer, handing it either
 * that value or the random generator supplied by the caller.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model
{
    public class DeletionMethodPass
    {
        public DeletionMethodPass(DeletionMethodPassFunc func, object passValue = null)
        {
            this.Function = func;
            this.PassValue = passValue;
        }

        public DeletionMethodPassFunc Function
        {
            get;
            set;
        }

        public object PassValue
        {
            get;
            set;
        }

        public void Execute(byte[] buffer, PseudoRNDMGen psRNDMGen)
        {
            // A null PassValue means the pass draws from psRNDMGen.
            this.Function(buffer, this.PassValue == null ? psRNDMGen : this.PassValue);
        }
    }
}
