/*
 * Hands out the executor for each install action type, creating it on first request and reusing it
 * afterwards. Uri actions get an executor built on the shared URI handler. Deploy actions get a
 * deploy executor wired to the communicator proxy, the dashboard singleton and a new deploy
 * request sender.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.MiniGui
{
    public class InstallActionExecutorProvider : IInstallActionExecutorProvider
    {
        private readonly IUriHandler uriHandler;
        private readonly ICommunicatorClientProxy communicatorClientProxy;
        /// <summary>
        /// Holds one executor per type and is filled by Get. Entries are never removed.
        /// </summary>
        private readonly Dictionary<InstallActionType, IInstallActionExecutor> installActionExecutors = new Dictionary<InstallActionType, IInstallActionExecutor>();

        public InstallActionExecutorProvider(IUriHandler uriHandler, ICommunicatorClientProxy communicatorClientProxy)
        {
            this.uriHandler = uriHandler;
            this.communicatorClientProxy = communicatorClientProxy;
        }

        public IInstallActionExecutor Get(InstallActionType type)
        {
            IInstallActionExecutor installActionExecutor;
            if (!installActionExecutors.TryGetValue(type, out installActionExecutor))
            {
                installActionExecutor = CreateInstallActionExecutor(type);
                // Reached only when creation succeeded, so an unsupported type throws before
                // anything is cached and fails again on each call.
                installActionExecutors.Add(type, installActionExecutor);
            }

            return installActionExecutor;
        }

        private IInstallActionExecutor CreateInstallActionExecutor(InstallActionType type)
        {
            switch (type)
            {
                case InstallActionType.Uri:
                    return new UriInstallActionExecutor(uriHandler);
                case InstallActionType.Deploy:
                    {
                        return new DeployInstallActionExecutor(
                            communicatorClientProxy, 
                            DashboardAccessor.Instance,
                            new DeployRequestSender(communicatorClientProxy, OeMixpanelEventTracker.Instance));
                    }
                default:
                    // Any type other than Uri and Deploy ends here.
                    throw new ArgumentException(string.Format("Install action '{0}' is not supported.", type), "type");
            }
        }
    }
}
