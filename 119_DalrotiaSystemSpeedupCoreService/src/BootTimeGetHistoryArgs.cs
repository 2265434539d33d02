/*
 * Serializable request carrying a single integer count, NumOfLastItems.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class BootTimeGetHistoryArgs : DefaultArgs
    {
        public int NumOfLastItems { get; set; }
    }
}
