/*
 * Contract for objects that expose a settable, untyped data context.
 */
namespace Dalrotia.GameBooster.UI.Common
{
    public interface IHasDataContext
    {
        object DataContext { get; set; }
    }
}
