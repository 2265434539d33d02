// Added: loads the UI's modules in dependency order, the way the Optimizer's 038 ModuleLoader.2.cs does. 127's Module is
// left out of its build (it registers proxies that do not compile yet), so the client proxies that are built are
// registered here with the registrations 127's Module gives them.
using System;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Client.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Application
{
    internal class ModuleLoader
    {
        // the order is important (based on dependencies)
        private readonly Type[] _modules = { typeof(ViewModels.Module), typeof(Views.Module) };

        internal void LoadModules(UnityContainer container)
        {
            RegisterClientServices(container);
            foreach (Type m in _modules)
                container.RegisterType(typeof(IModule), m, m.FullName, new ContainerControlledLifetimeManager());
            foreach (Type m in _modules)
            {
                Log.Info(LogModule.UI, "LoadModules init: " + m.FullName);
                container.Resolve<IModule>(m.FullName).Initialize();
            }
        }

        private static void RegisterClientServices(IUnityContainer Container)
        {
            ContractExtensions.RegisterAdditionalTypes(typeof(DefaultResponse).Assembly);
            Container.RegisterType<IExceptionReportService, ExceptionReportService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IClientCommunicationService, Core.Client.Services.Services.ClientCommunicationService>(new TransientLifetimeManager());
            Container.RegisterType<IConnectionServiceClient, ClientConnectionService>(new ContainerControlledLifetimeManager());
            // The proxies are internal to 127: each built one is registered, as 127's Module does, for the
            // I*ServiceClient contract it implements, as a singleton (with an empty pipe-name argument where its
            // constructor takes one).
            foreach (Type type in typeof(ClientConnectionService).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
                foreach (Type contract in type.GetInterfaces().Where(i => i.Name.EndsWith("ServiceClient") && i != typeof(IConnectionServiceClient)))
                    if (!Container.IsRegistered(contract))
                        Container.RegisterType(contract, type, null, new ContainerControlledLifetimeManager(),
                            type.GetConstructor(Type.EmptyTypes) == null && type.GetConstructor(new[] { typeof(string) }) != null
                                ? new InjectionMember[] { new InjectionConstructor("") } : new InjectionMember[0]);
        }
    }
}
