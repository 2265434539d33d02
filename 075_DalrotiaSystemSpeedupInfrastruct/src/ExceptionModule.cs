// The exception module the SystemSpeedup programs initialize (076, 085, 109, 120) and the exception
// contracts their code resolves, declared nowhere in SystemSpeedup (the Optimizer's 035 holds the earlier forms).
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Infrastructure.Exception
{
    public interface IExceptionService
    {
        void HandleException(System.Exception exception, bool silent = false);
    }

    /// <summary>Records a report under an identifier with free-form details.</summary>
    public interface IExceptionReportService
    {
        void NewReport(string identifier, string details);
    }

    /// <summary>Logs each exception; unless silent, it is also sent as an error report when a report service is registered.</summary>
    public class ExceptionService : IExceptionService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public void HandleException(System.Exception exception, bool silent = false)
        {
            Log.Error(LogModule.General, exception.GetType().Name + ": " + exception.Message);
            if (!silent && Container != null && Container.IsRegistered<IExceptionReportService>())
                Container.Resolve<IExceptionReportService>().NewReport(exception.GetType().FullName, exception.ToString());
        }
    }

    public class Module : UnityModule
    {
        /// <summary>The services have no exception window: showExceptionDialog = false is what they pass.</summary>
        public void Initialize(bool showExceptionDialog)
        {
            Container.RegisterType<IExceptionService, ExceptionService>(new ContainerControlledLifetimeManager()).Resolve<IExceptionService>();
        }

        public override void Initialize()
        {
            Initialize(true);
        }
    }
}
