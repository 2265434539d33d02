/*
 * Startup module that wires the host services into the Unity container. Initialize registers the
 * extra contract types from the assembly of DefaultResponse, then runs the database, misc, service
 * and backend registrations in that order. InitializeOnlyServices does the same but leaves out the
 * database and backend steps.
 */
using System;
using System.Reflection;

using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Modularity;

using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.SystemSpeedup.Infrastructure.Client;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Services;
using Dalrotia.SystemSpeedup.Infrastructure.Communication;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Exception.Service;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class Module : UnityModule
    {
        public override void Initialize()
        {
            Log.Info(LogModule.CoreHostModule, "Host.Services Initialize", false);

            // Notify converter this pipe has messages that need to use converters for enum types
            ContractExtensions.RegisterAdditionalTypes(typeof(DefaultResponse).Assembly);

            // Each step runs only after the one before it has returned.
            RegisterDatabase();
            RegisterMiscServices();
            RegisterServices();
            RegisterBackends();
        }

        public void InitializeOnlyServices()
        {
            Log.Info(LogModule.CoreHostModule, "Host.Services Initialize only services", false);

            // Notify converter this pipe has messages that need to use converters for enum types
            ContractExtensions.RegisterAdditionalTypes(typeof(DefaultResponse).Assembly);

            RegisterMiscServices();
            RegisterServices();
        }

        private void RegisterDatabase()
        {
            //Register database module
            try
            {
                // The database module is registered under its full type name, so repeated calls
                // find it and skip it instead of initializing it a second time.
                if (!Container.IsRegistered<IModule>(typeof(Dalrotia.SystemSpeedup.Core.Host.Database.Module).FullName))
                {
                    // The container-controlled lifetime keeps one instance, and Initialize is
                    // called right after it is resolved.
                    Container.RegisterType<IModule, Dalrotia.SystemSpeedup.Core.Host.Database.Module>(typeof(Dalrotia.SystemSpeedup.Core.Host.Database.Module).FullName, new ContainerControlledLifetimeManager())
                        .Resolve<IModule>(typeof(Dalrotia.SystemSpeedup.Core.Host.Database.Module).FullName)
                        .Initialize();
                }
            }
            catch (System.Exception ex)
            {
                // The error is only logged, so Initialize goes on with the later registration
                // steps.
                Log.Error(LogModule.CoreHostModule, "Host.Services Initialize database: " + ex.Message);
            }
        }
    }
}
