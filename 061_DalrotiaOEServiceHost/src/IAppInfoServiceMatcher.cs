/*
 * Maps an AppInfo to a service id string; UpdateRules takes a new service model dictionary.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IAppInfoServiceMatcher
    {
        string GetServiceIdByAppInfo(AppInfo appInfo);
        void UpdateRules(Dictionary<string, ServiceModel> serviceModelDictonary);
    }
}
