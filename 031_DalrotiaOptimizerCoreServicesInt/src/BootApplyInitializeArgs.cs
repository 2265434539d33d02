/*
 * Carries the session number for a boot-apply initialize request, inheriting the message routing
 * fields from DefaultArgs.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootApplyInitializeArgs : DefaultArgs
    {
        public int SessionId;
    }
}
