/*
 * Carries the delay value for a license activation request.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class LicenseActivateArgs : DefaultArgs
    {
        public int Delay { get; set; }
    }
}
