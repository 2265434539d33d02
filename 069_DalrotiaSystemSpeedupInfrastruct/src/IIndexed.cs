namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    /// <summary>
    /// indexer access to a value store
    /// </summary>
    public interface IIndexed
    {
        /// <summary>
        /// Keys are plain objects; implementations decide how they are compared.
        /// </summary>
        object this[object key] { get; set; }
    }
}
