/*
 * Column types used by ColumnSpecs; no explicit numbers are given, so PrimaryKey is 0 and
 * reordering shifts every value.
 */
namespace Dalrotia.Optimizer.Core.Host.Database
{
    public enum DatabaseDataType
    {
        PrimaryKey,
        Integer,
        Bool,
        String,
        DateTime,
        Long,
    }
}
