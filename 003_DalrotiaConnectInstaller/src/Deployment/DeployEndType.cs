/*
 * How a deployment ended; Cancelled is the zero member and so the default.
 */
namespace Dalrotia.Connect.Installer.Deployment
{
    public enum DeployEndType
    {
        Cancelled,
        Success,
        Error,
        Skipped,
    }
}
