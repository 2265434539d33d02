/*
 * Creates install action executors on first request and caches one per action type, wiring each
 * with the collaborators given to the constructor. Get checks the cache first, so repeated
 * requests for the same type return the same executor instance.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.UiCore
{
    /// <summary>
    /// This class is responsible for returning an instance of InstallActionExecutor for a specific type.
    /// </summary>
    public class InstallActionExecutorProvider : IInstallActionExecutorProvider
    {
        private readonly IUriHandler uriHandler;
        private readonly IMessageBroker messageBroker;
        private readonly IUriOpener uriOpener;
        /// <summary>
        /// Filled only by Get, so it holds entries just for types that have been requested and
        /// successfully created.
        /// </summary>
        private readonly Dictionary<InstallActionType, IInstallActionExecutor> installActionExecutors = new Dictionary<InstallActionType, IInstallActionExecutor>();

        public InstallActionExecutorProvider(IUriHandler uriHandler, IMessageBroker messageBroker, IUriOpener uriOpener)
        {
            this.uriHandler = uriHandler;
            this.messageBroker = messageBroker;
            this.uriOpener = uriOpener;
        }

        public IInstallActionExecutor Get(InstallActionType type)
        {
            IInstallActionExecutor installActionExecutor;
            // On a cache miss the executor is created before it is added, so an unsupported type
            // throws here and leaves nothing cached.
            if (!installActionExecutors.TryGetValue(type, out installActionExecutor))
            {
                installActionExecutor = CreateInstallActionExecutor(type);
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

                    // The deploy request sender is built from the message broker and the shared
                    // tracker instance; because of caching this happens once per provider.
                    return new DeployInstallActionExecutor(uriOpener, new DeployRequestSender(this.messageBroker, OeMixpanelEventTracker.Instance));
                default:
                    // Any type other than Uri or Deploy ends up here and is rejected, with the
                    // parameter name "type".
                    throw new ArgumentException(string.Format("Install action '{0}' is not supported.", type), "type");
            }
        }
    }
}
