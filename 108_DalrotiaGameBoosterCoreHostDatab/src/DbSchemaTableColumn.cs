/*
 * Numbers the schema table's two columns, Name and Version, from zero.
 */
namespace Dalrotia.GameBooster.Core.Host.Database
{
    public enum DbSchemaTableColumn
    {
        Name = 0,
        Version = 1
    }
}
