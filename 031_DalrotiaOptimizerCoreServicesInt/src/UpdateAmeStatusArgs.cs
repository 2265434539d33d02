/*
 * Carries one Wait flag for a status update request.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class UpdateAmeStatusArgs : DefaultArgs
    {
        public bool Wait { get; set; }
    }
}
