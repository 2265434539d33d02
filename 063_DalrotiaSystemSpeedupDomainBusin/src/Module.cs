/*
 * Makes sure the Data module is registered under its full type name and initialized, then
 * registers the business service and change tracker as single shared instances.
 */
using Dalrotia.SystemSpeedup.Core.Client.Domain.Data;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Domain.Business
{
    /// <summary>
    /// Business module
    /// </summary>
    public class Module : UnityModule
    {
        /// <summary>
        /// Initialize Business Module
        /// </summary>
        public override void Initialize()
        {
            // The Data module is looked up by its full type name, so a registration made elsewhere
            // under that name is reused.
            if (!Container.IsRegistered<IModule>(typeof(Core.Client.Domain.Data.Module).FullName))
            {

                // RegisterType returns the container, so the chained Resolve initializes the
                // instance just registered.
                Container.RegisterType<IModule, Core.Client.Domain.Data.Module>(
                    typeof(Core.Client.Domain.Data.Module).FullName,
                    new ContainerControlledLifetimeManager()).Resolve<IModule>(typeof(Core.Client.Domain.Data.Module).FullName).Initialize();
            }
            else
            {
                // Initialize runs again on the existing instance.
                Container.Resolve<IModule>(typeof(Core.Client.Domain.Data.Module).FullName).Initialize();
            }



            Container.RegisterType<IBusinessService, BusinessService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IBusinessChangeTrackerService, BusinessChangeTrackerService>(new ContainerControlledLifetimeManager());
        }
    }
}
