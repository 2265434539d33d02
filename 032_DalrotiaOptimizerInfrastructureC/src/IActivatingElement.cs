/*
 * Contract for objects that expose a settable, untyped ActivatingElement reference.
 */
namespace Dalrotia.Optimizer.Infrastructure.Common
{
    public interface IActivatingElement
    {
        object ActivatingElement { get; set; }
    }
}
