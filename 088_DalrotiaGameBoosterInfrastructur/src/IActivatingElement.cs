/*
 * Exposes one readable and writable object slot for implementers.
 */
namespace Dalrotia.GameBooster.Infrastructure.Common
{
    public interface IActivatingElement
    {
        object ActivatingElement { get; set; }
    }
}
