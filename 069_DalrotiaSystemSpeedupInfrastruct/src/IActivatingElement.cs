/*
 * Contract that exposes one untyped activating-element property, which can be read and written.
 */
namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public interface IActivatingElement
    {
        object ActivatingElement { get; set; }
    }
}
