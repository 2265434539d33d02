namespace Dalrotia.Optimizer.Core.DeviceOptimization
{
    using System;
    using System.Collections.Generic;
    using Dalrotia.Optimizer.Core.Host.Database;
    using Dalrotia.Optimizer.Core.Services.Interface;

    using Microsoft.Practices.Unity;

    using Dalrotia.Optimizer.Infrastructure.Database;

    /// <summary>
    /// Basic cleaner filter class
    /// </summary>
    public abstract class CleanerRepairFilter
    {
        /// <summary>
        /// The settings service
        /// </summary>
        protected ISettingsServiceHost _settingsService;

        /// <summary>
        /// The database service
        /// </summary>
        protected IDatabaseService _databaseService;

        /// <summary>
        /// Initializes a new instance of the <see cref="CleanerRepairFilter"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        protected CleanerRepairFilter(IUnityContainer container)
        {
            // Both services are resolved once here, so every filter built from the same container
            // shares that container's registrations for the settings and database services.
            _settingsService = container.Resolve<ISettingsServiceHost>();
            // Subclasses query scan results only through this service, and GetFileSize adds a
            // row's "FileSize" column to the running size total.
            _databaseService = container.Resolve<IDatabaseService>();
        }

        /// <summary>
        /// Gets the file size.
        /// </summary>
        protected readonly Func<Dictionary<string, string>, long> GetFileSize = list => list.ContainsKey("FileSize") ? TableHelper.ToLong(list["FileSize"]) : 0;
    }
}
