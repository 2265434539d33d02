/*
 * Takes proxy update requests and forwards them to a backend resolved from the Unity container.
 * The request is dropped when the General/NoProxyReconfig setting is anything but "0". A request
 * is rejected with an error response only when the settings service or the backend is unavailable.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// This services handles internet proxy settings update requests 
    /// from UI clients and passes them to the backend for execution.
    /// </summary>
    partial class InternetProxySettingsService : HostBaseService
    {
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// SettingsService component. Required by:
        ///  - Update() - Checks of the NoProxyReconfig not to update the settings
        /// </summary>
        public ISettingsServiceHost SettingsService { get; set; }


        /// <summary>
        /// Resolves the backend lazily and caches it; while it is not registered, null is returned
        /// and resolution is retried on every call.
        /// </summary>
        private IInternetProxySettingsBackend GetBackend()
        {
            if (_backend == null && Container.IsRegistered<IInternetProxySettingsBackend>())
            {
                _backend = Container.Resolve<IInternetProxySettingsBackend>();
            }

            return _backend;
        }


        public DefaultResponse Update(InternetProxySettingsArgs args)
        {
            IInternetProxySettingsBackend backend = GetBackend();
            // Both dependencies are needed before anything is read, so a missing one yields Error
            // without consulting settings.
            if (SettingsService == null || backend == null)
            {
                Log.Error(LogModule.NetSysMonitor, "Can't update proxy settings, since auxiliary services are not ready.");
                return new DefaultResponse
                    {
                        Response = EResponse.Error
                    };
            }

            var getNoProxyRecofig =
                SettingsService.GetValue(new SettingsGetArgs
                    {
                        Section = "General",
                        Key = "NoProxyReconfig",
                        Default = "0",
                    });

            // Only the exact string "0" allows the update; the Default of "0" makes an absent key
            // behave as enabled, while "1" or any other value skips it.
            if ("0".Equals(getNoProxyRecofig.Value))
            {
                backend.Update(args.ProxyType, args.ProxyServer, args.ProxyBypass);
            }
            else
            {
                Log.Info(LogModule.NetSysMonitor, "NoProxyReconfig is enabled");
            }

            // OK is returned both when the backend was updated and when reconfiguration was
            // skipped by the setting.
            return new DefaultResponse
                {
                    Response = EResponse.OK
                };
        }
    }
}
