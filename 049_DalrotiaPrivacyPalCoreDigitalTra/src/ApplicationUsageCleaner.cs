/*
 * Cleans the application-usage traces the user checked. DoExecute selects the checked
 * TracesApplicationUsage rows and passes each one to DeleteItem, which removes a registry value, a
 * file or a directory depending on the row's Format column. Progress advances after each row, and
 * cancellation is checked only after the current item finishes. A finally block then deletes the
 * checked rows and calls DynExclusions.Save. Any exception that escapes this path is logged and
 * makes DoExecute return false.
 */
#region

using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Contracts.Data;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves
using Microsoft.Practices.Unity;

#endregion

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    public class ApplicationUsageCleaner : DigitalTracesCommandBase
    {
        private int _progressCurrent;
        private int _progressLast;
        private int _progressMax;

        protected override bool DoExecute(int sessionId)
        {
            _progressCurrent = 0;
            _progressLast = 0;
            try
            {
                try
                {
                    var results = DatabaseService.Select("TracesApplicationUsage",
                        new Dictionary<string, string>
                            {
                                {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)}
                            });
                    _progressMax = results.Count;
                    foreach (var item in results)
                    {
                        // DeleteItem catches and logs its own failures, so an item that cannot be
                        // removed does not stop the loop.
                        DeleteItem(item);
                        UpdateProgress();
                        if (Cancelled)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // This runs after cancellation and after exceptions as well, so checked rows
                    // are dropped even for items that were never reached or that failed to delete.
                    DatabaseService.Delete("TracesApplicationUsage", new Dictionary<string, string>
                            {
                                {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)}
                            });
                    DynExclusions.Save(MasterScannerScanner.ApplicationUsage);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, "Unknown error while cleaning application usage: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reports only when the rounded percentage changes. With 200 rows, the first call gives
        /// 0.5, which Convert.ToInt32 rounds to the even value 0; that equals _progressLast, so
        /// nothing is sent. The second call gives 1 and is reported. With zero rows the loop never
        /// runs, so this division is never reached.
        /// </summary>
        private void UpdateProgress()
        {
            _progressCurrent++;
            var percentage = Convert.ToInt32(100.0 * ((double) _progressCurrent/(double) _progressMax));
            if (percentage == _progressLast)
            {
                return;
            }
            _progressLast = percentage;
            UpdateProgress(percentage);
        }

        private void DeleteItem(DatabaseBackendExecuteResultItem dbItem)
        {
            // Declared outside the try so the catch can log them; if reading the row fails first,
            // they are logged as empty.
            var path = string.Empty;
            var value = string.Empty;
            try
            {
                var contentType =
                    (TracesApplicationUsageContentType) TableHelper.ToInt(dbItem[TracesApplicationUsageTableColumn.Format.ToString()], 0);
                path = dbItem[TracesApplicationUsageTableColumn.Location.ToString()];
                value = dbItem[TracesApplicationUsageTableColumn.Value.ToString()];
                switch (contentType)
                {
                    // Registry rows pass Location as the key and Value as the value name. File
                    // rows join Location and Value into one path, while directory rows use
                    // Location alone. Format values that match no case are skipped without a log
                    // entry.
                    case TracesApplicationUsageContentType.RegistryValue:                        
                        Container.Resolve<IRegistryBackend>().DeleteValue(path, value, false);
                        break;
                    case TracesApplicationUsageContentType.File:
                        DeleteItem(System.IO.Path.Combine(path, value), 0L);
                        break;
                    case TracesApplicationUsageContentType.Directory:
                        DeleteItem(path, 16L);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, string.Format("Could not clean application usage item: location={0} value={1}; Message: {2}", path, value, ex.Message));
            }
        }
    }
}
