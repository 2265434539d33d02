/*
 * Reads the legacy auto-update mode as None, All or Selection; the return type is nullable, so it
 * can give no mode at all.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.SoftwareUpdater
{
    internal interface ILegacySettings
    {
        ProductAutoUpdateMode? GetAutoUpdateMode();
    }

    internal enum ProductAutoUpdateMode
    {
        None,

        All,

        Selection
    }
}
