/*
 * Limits a boot time history query to the given number of most recent entries.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootTimeGetHistoryArgs : DefaultArgs
    {
        public int NumOfLastItems { get; set; }
    }
}
