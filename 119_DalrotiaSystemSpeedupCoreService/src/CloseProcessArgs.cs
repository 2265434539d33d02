/*
 * Serializable request carrying the integer process id of the process to close.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class CloseProcessArgs : DefaultArgs
    {
        public int ProcessId { get; set; }
    }
}
