/*
 * Contract for objects that expose a settable, untyped Content value.
 */
namespace Dalrotia.GameBooster.UI.Common
{
    public interface IHasContent
    {
        object Content { get; set; }
    }
}
