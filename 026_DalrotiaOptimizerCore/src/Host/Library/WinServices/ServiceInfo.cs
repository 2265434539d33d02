/*
 * Plain value holder for a service's configuration, as returned by
 * IServiceConfigurator.GetServiceInfo; dependencies is one string, and startType reuses
 * ServiceStartupType.
 */
namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public struct ServiceInfo
    {
        public int serviceType;
        public ServiceStartupType startType;
        public int errorControl;
        public string binaryPathName;
        public string loadOrderGroup;
        public int tagID;
        public string dependencies;
        public string startName;
        public string displayName;
        public string description;
    }
}
