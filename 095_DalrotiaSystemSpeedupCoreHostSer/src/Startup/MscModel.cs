/*
 * Enumerates the MSC entity kinds and the two startup folder kinds.
 */
using ServiceStack.Text;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Startup
{
    #region Enums

    public enum MscEntityType
    {
        Registry,
        Link,
        Service
    }

    public enum StartupFolder
    {
        CommonStartup,
        Startup
    }

    #endregion
}
