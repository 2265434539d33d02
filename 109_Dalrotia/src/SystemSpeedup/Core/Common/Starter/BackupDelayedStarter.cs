/*
 * Runs the delayed boot items for one session, with only one instance allowed at a time.
 * DelayLoadBootOptimizer takes a named single-instance guard, builds a fresh Unity container and
 * hands it, with the session id, to BootDelayLoadHelper.Start. The container is disposed when that
 * call returns. Container setup initializes the exception module first and the communication
 * module second. Failures there are logged rather than thrown, so a partly initialized container
 * can still reach the helper.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Common.Starter
{
    public static class BackupDelayedStarter
    {
        private static UnityContainer NewContainer()
        {
            var container = new UnityContainer();
            InitContainer(container);
            return container;
        }
        
        /// <summary>
        /// The inner try lets the communication module start even when the exception module fails.
        /// The outer try keeps failures of the communication module from escaping container
        /// creation.
        /// </summary>
        private static void InitContainer(IUnityContainer container)
        {
            Log.Verbose(LogModule.Default, "Initializing container");
            try
            {
                try
                {
                    Log.Info(LogModule.GENERAL_INIT, "Initializing exception module...");
                    // Registered under its full type name with a container-controlled lifetime, so
                    // the Resolve below returns that single instance, which is then initialized
                    // with false.
                    container.RegisterType<Microsoft.Practices.Prism.Modularity.IModule, Infrastructure.Exception.Module>(typeof (Infrastructure.Exception.Module).FullName,
                        new ContainerControlledLifetimeManager());
                    ((Infrastructure.Exception.Module) container.Resolve<Microsoft.Practices.Prism.Modularity.IModule>(
                        typeof (Infrastructure.Exception.Module).FullName)).Initialize(false);

                }
                catch (System.Exception ex)
                {
                    Log.Error(LogModule.Default, "Cannot initialize exception module: " + ex.Message);
                }

                Log.Info(LogModule.GENERAL_INIT, "Initializing communication module...");
                ((UnityModule)container.Resolve<Module>()).Initialize();
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.GENERAL, "Initializing container error: " + ex.Message);
            }
        }

        public static void DelayLoadBootOptimizer(int sessionId)
        {
            Log.Verbose(LogModule.Default, "Delay load boot optimizer");

            // The guard name is the starter assembly name plus a fixed suffix; a second concurrent
            // call logs an error and returns without reading any boot items.
            using (var si = new SingleInstance(typeof (Program).Assembly.GetName().Name+"delayloadbootoptimizer", false))
            {
                if (!si.IsFirst)
                {
                    Log.Error(LogModule.Default, "There is already another instance running");
                    return;
                }

                using (IUnityContainer container = NewContainer())
                {
                    Log.Info(LogModule.Default, string.Format("Loading all delayed boot items for session {0}", sessionId));
                    BootDelayLoadHelper.Start(container, sessionId);
                }
            }
        }
    }
}
