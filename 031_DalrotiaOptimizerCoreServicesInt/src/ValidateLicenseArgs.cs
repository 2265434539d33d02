/*
 * Carries one flag for a license validation request limited to user data.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class ValidateLicenseArgs : DefaultArgs
    {
        public bool OnlyUserData { get; set; }
    }
}
