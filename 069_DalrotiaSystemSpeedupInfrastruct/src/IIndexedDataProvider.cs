/*
 * Contract for objects whose indexed table can be replaced, as IndexedPropertyChangeProvider does.
 */
namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public interface IIndexedDataProvider
    {
        IIndexedExplicit IndexedTable { get; set; }
    }
}
