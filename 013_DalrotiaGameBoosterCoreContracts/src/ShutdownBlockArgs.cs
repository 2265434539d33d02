/*
 * Argument for CreateShutdownBlock: a window handle and the message text.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class ShutdownBlockArgs
    {
        public IntPtr HWnd { get; set; }
        public string Message { get; set; }            
    }
}
