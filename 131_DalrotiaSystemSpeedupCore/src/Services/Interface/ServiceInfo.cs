/*
 * Record of one service with public fields: name, display name and a shadow copy protection flag.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public class ServiceInfo
    {
        public string Name;
        public string DisplayName;
        public bool IsShadowCopyProtected;
    }
}
