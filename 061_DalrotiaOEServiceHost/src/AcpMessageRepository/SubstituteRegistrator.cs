/*
 * Finds every object exported under the contract name SubstituteRepository, wraps each in a
 * resource provider built by SubstituteResourceProviderFactory, and registers it with the broker
 * as a substitute at the provider's own resource location. A repository that fails to convert or
 * register is logged and skipped, so the rest still register.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.OE.WinCore;
using static Dalrotia.OE.WinCore.DiContainer;
using Dalrotia.Acp;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public class SubstituteRegistrator
    {
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly WinCore.Lazy<ILogger> logger = new(LoggerFacade.GetCurrentClassLogger);

        public SubstituteRegistrator(IAcpMessageBroker acpMessageBroker)
        {
            this.acpMessageBroker = acpMessageBroker;
        }

        public void RegisterSubstitutes()
        {
            var substituteRepositories = FindExportedSubstituteRepositories();
            var providerFactory = new SubstituteResourceProviderFactory(acpMessageBroker);
            foreach (var repository in substituteRepositories)
            {
                try
                {
                    var provider = providerFactory.CreateSubstituteProviderFromRepository(repository);
                    acpMessageBroker.RegisterResourceProviderSubstitute(provider.ResourceLocation, provider);
                }
                catch (Exception e)
                {
                    // Only the exception message is logged; the factory's messages include the
                    // repository type, but the stack trace is dropped.
                    logger.Value.Error("Failed to create substitute provider. " + e.Message);
                }
            }
        }

        private IEnumerable<object> FindExportedSubstituteRepositories()
        {
            return CompositionContainer.GetExportedValues<object>("SubstituteRepository");
        }
    }
}
