/*
 * Names the process to close by its numeric id.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CloseProcessArgs : DefaultArgs
    {
        public int ProcessId { get; set; }
    }
}
