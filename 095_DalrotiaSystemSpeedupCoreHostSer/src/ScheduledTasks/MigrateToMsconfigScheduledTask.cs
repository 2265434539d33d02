#region Using directives

using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    /// <summary>
    /// Scheduled task for MigrateToMsconfig
    /// </summary>
    public class MigrateToMsconfigScheduledTask : ScheduledTaskBase
    {
        #region Private methods / fields
        /// <summary>
        /// Boot optimizer
        /// </summary>
        IBootOptimizerServiceCommunication _bootOptimizer;

        /// <summary>
        /// Still running flag
        /// </summary>
        private bool _isRunning;
        #endregion

        #region Public methods / fields
        /// <summary>
        /// Unity container where the boot optimizer service will be resolved
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            get;
            set;
        }

        /// <summary>
        /// Starts the boot optimizer migration.
        /// </summary>
        public override void Start()
        {
            // Set before the service is resolved, so IsRunning reports true from the moment Start
            // is called; the early return below leaves it true.
            _isRunning = true;

            //IMPORTANT: this is a static registration instead of a registration in Unity service constructor 
            // (see IPluginDescription)
            // because IBootOptimizer can't be checked if implemented on offline - without interface will work with default
            // implementation and hence will always skip any migration.
            // A simple "Container.Resolve<IBootOptimizer>()" would work but it doesn't skip the registration if implemented
            // on offline configuration.
            if (!Container.IsRegistered<IBootOptimizerServiceCommunication>())
            {
                // The container-controlled lifetime keeps one boot optimizer instance for the
                // container, so later resolves get the same service.
                Container.RegisterType<IBootOptimizerServiceCommunication, BootOptimizerService>(
                    new ContainerControlledLifetimeManager());
            }
            _bootOptimizer = Container.Resolve<IBootOptimizerServiceCommunication>();
            if (_bootOptimizer == null)
            {
                Log.Error(LogModule.BootOptimizer,
                          "Boot optimizer migration failed: the service can't be resolved.");
                return;
            }

            // Note: do an asynchronous call with Task
            TaskFactory.Start("MigrateToMsconfigScheduledTask.Start", () =>
            {
                _bootOptimizer.Migrate(new BootOptimizerMigrateArgs
                    {
                        SessionId = SessionId
                    });
                _isRunning = false;
            });
        }

        /// <summary>
        /// Stops the task.
        /// </summary>
        public override void Stop()
        {
        }

        /// <summary>
        /// Tells us whether the task is executed.
        /// </summary>
        /// <returns>true if it is executed, false otherwise.</returns>
        public override bool IsRunning()
        {
            return _isRunning;
        }
        #endregion
    }
}
