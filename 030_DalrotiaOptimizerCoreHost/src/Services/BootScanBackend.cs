using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Host.Services.Startup;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Exception;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class BootScanBackend : IBootScanBackend
    {
        [Dependency]
		public IUnityContainer Container { get; set; }

        /// <summary>
        /// Gets or sets additional search helper for all psyches
        /// </summary>
        [Dependency]
        public StartupSearchHelper StartupSearchHelper { get; set; }

        private void CreateErrorReport(Exception exception)
        {
            // Reporting is optional and happens only when the container provides the service.
            if (!Container.IsRegistered<IExceptionReportService>())
                return;

            var errorReport = Container.Resolve<IExceptionReportService>();
            errorReport.NewReport(ErrorReport.ExceptionToIdentifier(exception), "BootScanBackend Fatal:" + "\n" + exception.StackTrace);
        }

        /// <summary>
        /// Gets a list of file items; 
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns>list of file; empty list if none found</returns>
        public List<IFileStartupItem> GetFileStartup(int sessionId)
        {
            try
            {
                return StartupSearchHelper.FindFileItems(sessionId);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.StartupOptimizer, "Error getting file startup items: " + e.Message);
                CreateErrorReport(e);
                // Errors are logged and reported rather than thrown. The caller cannot tell a
                // failure from an empty result.
                return new List<IFileStartupItem>();
            }
        }

        /// <summary>
        /// Gets a list of registry items startup
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns>list of registry; empty list if none found</returns>
        public List<IRegistryStartupItem> GetRegistryStartup(int sessionId)
        {
            try
            {
                return StartupSearchHelper.FindRegistryItems(sessionId);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.StartupOptimizer, "Error getting registry startup items: " + e.Message);
                CreateErrorReport(e);
                return new List<IRegistryStartupItem>();
            }
        }

        /// <summary>
        /// Gets a list of service items startup
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns>list of services; empty list if none found</returns>
        public List<IServiceStartupItem> GetServiceStartup(int sessionId)
        {
            try
            {
                return StartupSearchHelper.FindServiceItems(sessionId);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.StartupOptimizer, "Error getting service startup items: " + e.Message);
                CreateErrorReport(e);
                return new List<IServiceStartupItem>();
            }
        }
    }
}
