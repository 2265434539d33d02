/*
 * Argument for ForcePeriodicalValidation, with one flag that limits it to user data.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class ForcePeriodicalValidationArgs
    {
        public bool OnlyUserData { get; set; }
    }
}
