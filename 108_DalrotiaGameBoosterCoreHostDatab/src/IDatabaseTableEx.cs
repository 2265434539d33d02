/*
 * Adds hooks that run after a table is created or migrated, and the migration hook also gets the
 * previous version.
 */
namespace Dalrotia.GameBooster.Core.Host.Database
{
    public interface IDatabaseTableEx : IDatabaseTable
    {
        void AfterCreation(IDatabaseService database);
        void AfterMigration(IDatabaseService database, int previousVersion);
    }
}
