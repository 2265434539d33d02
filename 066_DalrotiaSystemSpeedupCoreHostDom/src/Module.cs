/*
 * Sets up this business layer in the Unity container when Prism initializes the module. It first
 * makes sure the data-layer Module is registered as a named singleton IModule and initializes it.
 * It then registers the business service and the change-tracker service as singletons, and adds a
 * business factory for each of the five scan and boot entities.
 */
using Dalrotia.SystemSpeedup.Core.Host.Domain.Data;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Modularity;
namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
    public class Module : BusinessUnityModule
    {
        public override void Initialize()
        {
            // The registration name is the data Module's full type name; the check prevents a
            // second registration, but both branches call Initialize, so each run of this method
            // initializes the data module again.
            if (!Container.IsRegistered(typeof(IModule), typeof(global::Dalrotia.SystemSpeedup.Core.Host.Domain.Data.Module).FullName))
            {
                Container.RegisterType<IModule, global::Dalrotia.SystemSpeedup.Core.Host.Domain.Data.Module>(
                    typeof(global::Dalrotia.SystemSpeedup.Core.Host.Domain.Data.Module).FullName,
                    new ContainerControlledLifetimeManager())
                    .Resolve<IModule>(typeof(global::Dalrotia.SystemSpeedup.Core.Host.Domain.Data.Module).FullName)
                    .Initialize();
            }
            else
            {
                Container.Resolve<IModule>(typeof(global::Dalrotia.SystemSpeedup.Core.Host.Domain.Data.Module).FullName).Initialize();
            }
            Container.RegisterType<IBusinessService, BusinessService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IBusinessChangeTrackerService, BusinessChangeTrackerService>(new ContainerControlledLifetimeManager());

            RegisterBusinessFactory<IBoJunkScanResult, BoJunkScanResult>();
            RegisterBusinessFactory<IBoRegistryScanResult, BoRegistryScanResult>();
            RegisterBusinessFactory<IBoPrivacyScanResult, BoPrivacyScanResult>();
            RegisterBusinessFactory<IBoBootOptimizeResult, BoBootOptimizeResult>();
            RegisterBusinessFactory<IBoBootTimeHistory, BoBootTimeHistory>();
        }
    }
}
