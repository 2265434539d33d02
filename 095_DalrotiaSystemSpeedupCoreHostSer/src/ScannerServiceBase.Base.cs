/*
 * Handles the cleaner's scan callbacks and stores scan scores for ScannerServiceBase. OnInitialize
 * resets statistics, empties the stored results for the entity type and marks the scan
 * initialized. OnDeinitialize flushes queued items with a save and then writes the scores.
 * OnProgress watches the client pipe. Scores go to the Scanner settings section under _issueKey,
 * _sizeKey and _timestampKey, formatted with the invariant culture so ReadScore can parse them
 * back.
 */
#region

using System;
using System.Globalization;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;
using Microsoft.Practices.Unity;
using SpeedupInterface;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    internal partial class ScannerServiceBase<IBo> : HostPipeService, IScannerServiceCommunication, ICleanerScanCallback
        where IBo : IBusinessEntity
    {
        #region Callbacks

        #region ICleanerScanCallback Members

        void ICleanerScanCallback.OnDeinitialize()
        {
            Log.Info(LogModule.SERVICES_SPEEDUP_SCANNERS, "OnDeinitialize <" + typeof(IBo).Name + ">");

            // Flush with saveChanges true so items still queued after the scan loop's last pass
            // are stored and committed before scores are written.
            UpdateDb(true);

            UpdateScore();
        }

        void ICleanerScanCallback.OnInitialize()
        {
            Log.Info(LogModule.SERVICES_SPEEDUP_SCANNERS, "OnInitialize <" + typeof(IBo).Name + ">");

            // Locked because GetCategories and GetItems read the statistics under the same lock
            // from other calls.
            lock (_statistics)
            {
                _statistics.Reset();
            }

            ClearDb();

            // From here GetStatus reports rcScanning instead of rcInitializing while the scan
            // thread is alive.
            _initialized = true;
        }

        void ICleanerScanCallback.OnProgress(string location)
        {
            Log.Spam(LogModule.SERVICES_SPEEDUP_SCANNERS, "OnProgress <" + typeof(IBo).Name + ">");

            // if the client has lost its connection, cancel the scan
            if (m_serverStream != null && !m_serverStream.IsConnected)
            {
                Log.Error(LogModule.SERVICES_COMMUNICATION, "Lost connection -> CancelScan <" + typeof(IBo).Name + ">");
                // Cancel on a separate task so this callback returns to the cleaner without
                // waiting on CancelScan.
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () => CancelScan());
            }
        }

        #endregion

        #endregion


        private void UpdateScore()
        {
            // A canceled scan, or one never started because _canceled begins true, leaves the
            // previously stored scores in place.
            if (_canceled) return;
            WriteScore(this._issueScore.ToString(CultureInfo.InvariantCulture), _issueKey);
            WriteScore(this._sizeScore.ToString(CultureInfo.InvariantCulture), _sizeKey);
            WriteScore(DateTime.Now.ToString(CultureInfo.InvariantCulture), _timestampKey);
        }

        protected decimal ReadScore(string regKey)
        {
            string valueRetrieved = SettingsService.GetValue(new SettingsGetArgs
                                                                 {
                                                                     Section = SettingsSections.Scanner,
                                                                     Key = regKey,
                                                                     Default = "0"
                                                                 }).Value;
            decimal ret = 0;
            // A missing key yields the default "0", and text that does not parse leaves ret at 0.
            // For example, "150" reads as 150 and "abc" as 0.
            decimal.TryParse(valueRetrieved, NumberStyles.Number, CultureInfo.InvariantCulture, out ret);
            return ret;
        }

        protected void WriteScore(string scoreString, string regKey)
        {
            SettingsService.SetValue(new SettingsSetArgs
                                         {
                                             Section = SettingsSections.Scanner,
                                             Key = regKey,
                                             Value = scoreString
                                         });
        }
    }
}
