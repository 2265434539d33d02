/*
 * Plain field holder for one service entry returned by IServicesBackend.GetServices.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public class ServiceInfo
    {
        public string Name;
        public string DisplayName;
        public bool IsShadowCopyProtected;
    }
}
