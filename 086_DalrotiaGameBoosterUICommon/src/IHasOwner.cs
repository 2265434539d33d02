/*
 * Contract for objects that accept an untyped owner through SetOwner.
 */
namespace Dalrotia.GameBooster.UI.Common
{
    public interface IHasOwner
    {
        void SetOwner(object owner);
    }
}
