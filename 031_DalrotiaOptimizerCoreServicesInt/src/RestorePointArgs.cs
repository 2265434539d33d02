using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class RestorePointArgs : DefaultArgs
    {
        /// <summary>
        /// The unique number of the restore
        /// </summary>
        public int Sequence { get; set; }
    }
}
