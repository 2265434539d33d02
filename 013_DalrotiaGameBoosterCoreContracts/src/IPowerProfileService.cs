/*
 * Boost option that applies a custom power profile and restores the earlier one.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface IPowerProfileService : IBoostable
    {
        DefaultResponse ApplyCustomPowerProfile();

        DefaultResponse RestorePowerProfile();
    }
}
