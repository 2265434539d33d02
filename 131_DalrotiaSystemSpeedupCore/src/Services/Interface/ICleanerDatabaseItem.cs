/*
 * Cleaner item stored in a database: a query, a value, a numeric format and integer flags.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ICleanerDatabaseItem : ICleanerItem
    {
        string Database { get; set; }
        string Query { get; set; }
        uint Format { get; set; }
        string Value { get; set; }
        int Flags { get; set; }
    }
}
