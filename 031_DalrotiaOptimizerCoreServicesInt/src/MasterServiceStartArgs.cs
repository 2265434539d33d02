/*
 * Carries a session number. The master service scan and clean arguments both derive from this
 * type.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class MasterServiceStartArgs : DefaultArgs
    {
        public int SessionId { get; set; }
    }
}
