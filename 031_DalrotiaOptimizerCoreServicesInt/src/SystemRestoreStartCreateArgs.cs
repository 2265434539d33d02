/*
 * Carries the name given to a new system restore point.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class SystemRestoreStartCreateArgs : DefaultArgs
    {
        public string Name { get; set; }
    }
}
