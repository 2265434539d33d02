/*
 * Cleaner item that points into a database: a query against a named database, plus format, value
 * and flag fields.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ICleanerDatabaseItem : ICleanerItem
    {
        string              Database { get; set; }
        string              Query { get; set; }
        uint                Format { get; set; }
        string              Value { get; set; }
        int                 Flags { get; set; }
    }
}
