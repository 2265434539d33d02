/*
 * Wires the client services into a Unity container and connects them over a named pipe. Initialize
 * registers contract types and the singleton exception and connection services, calls the
 * RegisterServices hook, then adjusts the thread pool. ConnectClientConnectionService uses that
 * connection service and, on an OK reply, calls the InitializeServices hook; ShutDown
 * deinitializes the same singleton. ModuleTray fills RegisterServices with one singleton per
 * client service, each built with a name ending in "Tray".
 */
using System.Reflection;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    public class ModuleBase : UnityModule, IClientServicesModule
    {
        /// <summary>
        /// Hook called by Initialize after the base registrations; it is empty here and overridden
        /// by ModuleTray.
        /// </summary>
        protected virtual void RegisterServices()
        {
        }

        /// <summary>
        /// Hook called only after a connection attempt gets an OK reply.
        /// </summary>
        protected virtual void InitializeServices()
        {
        }

        public override void Initialize()
        {
            Log.Info(LogModule.ClientService, "Client.Services Initialize", false);

            // Makes the contract types in the assemblies of ServiceCreateRequest and
            // DefaultResponse known to ContractExtensions before services are registered.
            ContractExtensions.RegisterAdditionalTypes(typeof(ServiceCreateRequest).Assembly);
            ContractExtensions.RegisterAdditionalTypes(typeof(DefaultResponse).Assembly);

            // ContainerControlledLifetimeManager keeps one instance per container, so
            // ConnectClientConnectionService and ShutDown resolve the same connection object.
            Container.RegisterType<IExceptionReportService, ExceptionReportService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IConnectionService, ClientConnectionService>(new ContainerControlledLifetimeManager());

            Log.Verbose(LogModule.ClientService, "Client.Services Registering services");

            // Runs after the shared registrations above, so overrides can rely on them being
            // present.
            RegisterServices();

            Log.Verbose(LogModule.ClientService, "Client.Services Adjusting thread pool size");

            ThreadPoolAdjuster.UpdateThreadPoolSize();
        }

        public bool ConnectClientConnectionService(string pipeName)
        {
            var result = false;

            Log.Info(LogModule.ClientService, "Client.Services connect", false);

            // Needs Initialize to have run first, since that registers ClientConnectionService for
            // this interface; the as-cast gives null for any other implementation.
            var clientConnectionService = Container.Resolve<IConnectionService>() as ClientPipeService;

            clientConnectionService.PipeName = pipeName;
            Log.Info(LogModule.ClientService, "Client.Services Connect...", false);

            // If no pipe with this name is found, no connection request is sent and false is
            // returned.
            if (PipeServiceHelper.PipeExists(pipeName, 1000))
            {
                var response = ((IClientConnectionService)clientConnectionService).InitClientConnectionService();

                // Only OK returns true. The other listed responses just log an error, and any
                // unlisted response returns false without logging.
                switch (response.Response)
                {
                    case EResponse.OK:
                        Log.Verbose(LogModule.ClientService, "Client.Services Initializing services");
                        InitializeServices();
                        Log.Info(LogModule.ClientService, "Client.Services Connect done", false);
                        result = true;
                        break;
                    case EResponse.Error:
                        Log.Error(LogModule.ClientService, "Client.Services Connect-Response error");
                        break;
                    case EResponse.ExceptionUpdateIsRunning:
                        Log.Error(LogModule.ClientService, "Client.Services Connect failed");
                        break;
                    case EResponse.Denied:
                        Log.Error(LogModule.ClientService, "Client.Services Connect denied");
                        break;
                }
            }
            else
            {
                Log.Error(LogModule.ClientService, "Client.Services Connect not possible");
            }

            return result;
        }

        public void ShutDown()
        {
            Log.Info(LogModule.ClientService, "DeinitClientConnectionService", false);

            // Resolves the singleton used during connection, so it still holds the pipe name set
            // there.
            var client = Container.Resolve<IConnectionService>() as IClientConnectionService;

            client.DeinitClientConnectionService();
        }
    }

    public class ModuleTray : ModuleBase
    {
        private const string ServiceTraySuffix = "Tray";

        protected override void RegisterServices()
        {
            // Dispatcher.CurrentDispatcher belongs to the thread running Initialize and is created
            // if that thread has none, so services resolving Dispatcher get that thread's
            // dispatcher.
            Container.RegisterInstance(Dispatcher.CurrentDispatcher, new ContainerControlledLifetimeManager());

            // Each InjectionConstructor passes the class name plus the suffix as the string
            // constructor argument. For example, "ErrorReportService" + "Tray" gives
            // "ErrorReportServiceTray".
            Container.RegisterType<IErrorReportService, ErrorReportService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(ErrorReportService).Name + ServiceTraySuffix));
            Container.RegisterType<ISettingsService, SettingsService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(SettingsService).Name + ServiceTraySuffix));
            Container.RegisterType<IUtilsService, UtilsService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(UtilsService).Name + ServiceTraySuffix));
            Container.RegisterType<IProductUpdateService, ProductUpdateService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(ProductUpdateService).Name + ServiceTraySuffix));
            Container.RegisterType<ISchedulerService, SchedulerService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(SchedulerService).Name + ServiceTraySuffix));
            Container.RegisterType<IBootOptimizerService, BootOptimizerService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(BootOptimizerService).Name + ServiceTraySuffix));
            Container.RegisterType<IStartupGuardService, StartupGuardService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(StartupGuardService).Name + ServiceTraySuffix));
            Container.RegisterType<IStatisticsService, StatisticsService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(StatisticsService).Name + ServiceTraySuffix));
            Container.RegisterType<ILicenseService, LicenseService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(LicenseService).Name + ServiceTraySuffix));
        }
    }
}
