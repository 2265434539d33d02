// PrivacyPal's exception module (Infrastructure.Exception is missing from the first commit), written from its
// callers: the host and the apps register Module, resolve IExceptionService and report through IExceptionReportService.
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Infrastructure.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Infrastructure.Exception
{
    /// <summary>Records a report under an identifier with free-form details.</summary>
    public interface IExceptionReportService
    {
        void NewReport(string identifier, string details);
    }

    public interface IExceptionService
    {
        void HandleException(System.Exception exception, bool silent = false);

        /// <summary>From now on unhandled exceptions of the process are handled (logged and reported) too.</summary>
        void RegisterExceptionsUntilSignalled();
    }

    /// <summary>Logs each exception; unless silent, a registered IExceptionReportService gets a report of it.</summary>
    public class ExceptionService : IExceptionService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public void HandleException(System.Exception exception, bool silent = false)
        {
            Log.Error(LogModule.EXCEPTION, exception.GetType().Name + ": " + exception.Message);
            if (!silent && Container != null && Container.IsRegistered<IExceptionReportService>())
                Container.Resolve<IExceptionReportService>().NewReport(exception.GetType().FullName, exception.ToString());
        }

        public void RegisterExceptionsUntilSignalled()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
                HandleException(args.ExceptionObject as System.Exception ?? new System.Exception(Convert.ToString(args.ExceptionObject)));
        }
    }

    public class Module : UnityModule
    {
        /// <summary>showExceptionDialog: the UI apps pass true; this module has no dialog of its own, so it only registers the service.</summary>
        public void Initialize(bool showExceptionDialog)
        {
            Container.RegisterType<IExceptionService, ExceptionService>(new ContainerControlledLifetimeManager());
        }

        public override void Initialize()
        {
            Initialize(true);
        }
    }
}
