namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    /// <summary>
    /// indexer implementation pattern w/ explicit generic
    /// </summary>
    public interface IIndexedExplicit : IIndexed
    {
        /// <summary>
        /// Returns old and new value so callers can tell whether anything was written.
        /// </summary>
        IndexedSetterResult SetValue(object key, object value);

        object GetValue(object key);

        /// <summary>
        /// Typed read; the implementation decides what a missing key or wrong type does.
        /// </summary>
        T GetValue<T>(object key);
    }
}
