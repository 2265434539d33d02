/*
 * Installation outcome; Cancelled is an alias with the same value as Canceled, so both spellings
 * match.
 */
namespace Dalrotia.Connect.Installer.Deployment.App
{
    public enum InstallationResult
    {
        Succeeded,
        Error,
        Canceled,
        Cancelled = Canceled
    }
}
