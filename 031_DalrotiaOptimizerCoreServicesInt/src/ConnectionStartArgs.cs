/*
 * Carries the name of the pipe to start a connection on.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class ConnectionStartArgs : DefaultArgs
    {
        public string PipeName { get; set; }
    }
}
