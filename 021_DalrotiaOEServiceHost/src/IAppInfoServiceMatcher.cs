/*
 * Maps an AppInfo to a service id, using matching rules updated from a string-keyed dictionary of
 * service models.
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
