/*
 * Gives application-usage scanners a shared lifecycle around one buffer of table rows. DoExecute
 * loads static file and registry-key exclusions plus dynamic exclusions, empties the buffer,
 * deletes this scanner's earlier rows and creates the session helper. PushDbItem then filters and
 * buffers rows, and FlushDbItems unloads the static exclusions and bulk-inserts the buffer.
 * PushDbItem relies on exclusions that DoExecute loads and FlushDbItems unloads, so the calls must
 * come in that order.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    public abstract class ApplicationUsageScannerBase : DigitalTracesCommandBase
    {
        #region Fields

        protected const string MsOfficeScanId = "1";
        protected const string OtherAppsScanId = "2";
        protected const string WindowsScanId = "3";
        protected const string ExplorerScanId = "4";

        /// <summary>
        /// Pending rows, each mapping a column name to its text value. PushDbItem fills the buffer,
        /// and DoExecute and FlushDbItems empty it.
        /// </summary>
        private readonly List<Dictionary<string, string>> _dbItems = new List<Dictionary<string,string>>();

        protected string ScannerId = "";
        protected UserModeHelper _umh;

        #endregion Fields

        #region Structures
        protected enum AppHistoryFormat
        {
            Registry = 1,
            File = 2
        }
        #endregion Structures

        #region Methods

        protected override bool DoExecute(int sessionId)
        {
            // A derived class must set ScannerId before this runs, because the id keys both the
            // deleted and the inserted rows.
            if (string.IsNullOrEmpty(ScannerId))
            {
                throw new System.Exception("scanner id is not defined in the derived class");
            }

            StatExclusions.Load(ExclusionType.File, sessionId);
            StatExclusions.Load(ExclusionType.RegKey, sessionId);
            DynExclusions.Load(MasterScannerScanner.ApplicationUsage);

            _dbItems.Clear();
            DatabaseService.Delete("TracesApplicationUsage", new Dictionary<string, string>
            {
                { TracesApplicationUsageTableColumn.Scanner.ToString(), ScannerId }
            });
            _umh = new UserModeHelper(sessionId);
            return true;
        }

        protected void PushDbItem(string category, string location, string value, AppHistoryFormat format)
        {
            var exclusionType = format == AppHistoryFormat.File ? ExclusionType.File : ExclusionType.RegKey;
            // The match path is the location stripped of surrounding backslashes, then a
            // backslash, then the value. For example, ...\List\ and File1 give ...\List\File1.
            if (StatExclusions.Match(exclusionType, location.Trim('\\') + "\\" + value)) return;

            _dbItems.Add(new Dictionary<string, string>
            {
                { CleanerResultTableBaseColumn.DefaultValue.ToString(), TableHelper.FromBool(true) },
                { CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true) },
                { CleanerResultTableBaseColumn.Category.ToString(), category },
                { TracesApplicationUsageTableColumn.Format.ToString(), ((int)format).ToString() },
                { TracesApplicationUsageTableColumn.Location.ToString(), location },
                { TracesApplicationUsageTableColumn.Value.ToString(), value },
                { TracesApplicationUsageTableColumn.Scanner.ToString(), ScannerId }
            });
        }

        protected void FlushDbItems()
        {
            StatExclusions.Unload(ExclusionType.File);
            StatExclusions.Unload(ExclusionType.RegKey);

            if (!_dbItems.Any()) return;

            // A failed insert is only logged. The buffer is still cleared, so those rows are not
            // retried.
            if (!DatabaseService.BulkInsert("TracesApplicationUsage", _dbItems))
            {
                Log.Error(LogModule.ModuleDigitalTraces, "Bulk insert into TracesApplicationUsage failed");
            }
            _dbItems.Clear();
        }
        #endregion Methods
    }
}
