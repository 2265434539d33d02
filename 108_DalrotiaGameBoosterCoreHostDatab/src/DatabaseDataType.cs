/*
 * Lists the column types that a table's Layout can assign to its columns.
 */
namespace Dalrotia.GameBooster.Core.Host.Database
{
    public enum DatabaseDataType
    {
        PrimaryKey,
        Integer,
        Bool,
        String,
        DateTime,
        Long
    }
}
