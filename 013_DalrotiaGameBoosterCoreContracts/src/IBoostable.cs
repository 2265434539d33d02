/*
 * Implemented by each boost option so that its BoostableState status object can be fetched.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface IBoostable
    {
        BoostableState GetBoostable();
    }
}
