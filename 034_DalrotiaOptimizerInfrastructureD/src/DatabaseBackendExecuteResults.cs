using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.Optimizer.Infrastructure.Database
{
    // We can't alias ListString = List<Dictionary<string,string>> because "Can't deserialize a System.Collections.Generic.List<System.Collections.Generic.Dictionary<string,string>> from REST endpoints. Consider using a collection wrapper type (i.e. MyListOfStrings override of List<string>). Alternatively, mark the member with DataMemberAttribute and change its type to System.Collections.Generic.Dictionary<string,string>[], or specify the class in KnownTypeAttribute attributes" and we don't wanna do that manually
    [System.Serializable]
    public class DatabaseBackendExecuteResultItem : Dictionary<string, string>
    {
	    /// <summary>
	    /// Default constructor, needed for deserialization.
	    /// </summary>
	    public DatabaseBackendExecuteResultItem() : base() { }
        public DatabaseBackendExecuteResultItem(int capacity) : base(capacity) { }
        /// <summary>
        /// Deserialization constructor that lets Dictionary restore its contents for
        /// [Serializable].
        /// </summary>
        public DatabaseBackendExecuteResultItem(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Rows returned by a read, one dictionary of column to value per row.
    /// </summary>
    public class DatabaseBackendExecuteResults : List<DatabaseBackendExecuteResultItem>
    {
        public DatabaseBackendExecuteResults() : base() { }
        public DatabaseBackendExecuteResults(int capacity) : base(capacity) { }
    }


    /// <summary>
    /// Totals of checked and achievable counts and sizes for one subcategory.
    /// </summary>
    public class ScannerSubcategorySummary
    {
        public long CheckedCount;
        public long AchievableCount;

        public long CheckedSize;
        public long AchievableSize;
    }
}
