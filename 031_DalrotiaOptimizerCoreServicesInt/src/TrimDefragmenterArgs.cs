/*
 * Names the single drive letter on which trim is run.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class TrimDefragmenterArgs : DefaultArgs
    {
        public char Drive { get; set; }
    }
}
