/*
 * Base class for the repair filters: it resolves the settings and database services from the
 * container and gives subclasses a row size reader.
 */
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization
{
    public abstract class CleanerRepairFilter
    {
        protected ISettingsServiceHost _settingsService;
        protected IDatabaseService _databaseService;

        /// <summary>
        /// A row without a FileSize key counts as 0 bytes instead of failing the lookup.
        /// </summary>
        protected readonly System.Func<Dictionary<string, string>, long> GetFileSize = list => list.ContainsKey("FileSize") ? TableHelper.ToLong(list["FileSize"]) : 0;

        protected CleanerRepairFilter(IUnityContainer container)
        {
            _settingsService = container.Resolve<ISettingsServiceHost>();
            _databaseService = container.Resolve<IDatabaseService>();
        }
    }
}
