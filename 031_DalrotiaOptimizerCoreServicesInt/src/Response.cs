/*
 * Defines the result objects the service returns for system restore, utility, score, boot
 * optimizer, settings, license, connection and scanner requests, plus plain records for account,
 * license and status data and the argument of the boot-time ready event. Most classes extend
 * DefaultResponse, adding one or a few members beside the inherited Response code, and are marked
 * [Serializable]. Logic lives in only two places. BootOptimizerHistoryResponse flattens dated
 * history entries into two parallel lists and an index, and can rebuild a dictionary from them.
 * LicenseResponse's constructor gives each of its properties an empty default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Core.Common.Library.Defragmenter;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class SystemRestoreResponse : DefaultResponse
    {
        public SystemRestoreResult Result { get; set; }
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// One element of SystemRestorePointsResponse.RestorePointsList. EventType, Sequence and
    /// PointType stay plain ints with no enum mapping here.
    /// </summary>
    [Serializable]
    public class SystemRestorePoint
    {
        public string Title { get; set; }
        public int EventType { get; set; }
        public int Sequence { get; set; }
        public int PointType { get; set; }
        public DateTime CreationTime { get; set; }
    }

    /// <summary>
    /// Ready is a flag separate from the inherited Response code. RestorePointsList has no
    /// initializer and stays null until it is assigned.
    /// </summary>
    [Serializable]
    public class SystemRestorePointsResponse : DefaultResponse
    {
        public List<SystemRestorePoint> RestorePointsList { get; set; }
        public bool Ready { get; set; }
    }

    [Serializable]
    public class SystemRestoreCreateStatusResponse : DefaultResponse
    {
        public SystemRestoreCreateStatus Status { get; set; }
        public int ErrorCode { get; set; }
    }

    [Serializable]
    public class UtilsVersionResponse : DefaultResponse
    {
        public string Version { get; set; }
    }

    [Serializable]
    public class UtilsGetDrivesResponseItem
    {
        public UtilsGetDrivesType Type { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public UtilsGetDrivesFlags Flags { get; set; }
    }

    /// <summary>
    /// Drives has no initializer either, so readers must allow for null.
    /// </summary>
    [Serializable]
    public class UtilsGetDrivesResponse : DefaultResponse
    {
        public List<UtilsGetDrivesResponseItem> Drives { get; set; }
    }

    [Serializable]
    public class UtilsGetSystemDriveTypeResponse : DefaultResponse
    {
        public UtilsDriveType Type { get; set; }
    }

    [Serializable]
    public class UtilsResultBoolResponse : DefaultResponse
    {
        public bool Value { get; set; }
    }

    [Serializable]
    public class UtilsGetFileIconResponse : DefaultResponse
    {
        public byte[] BitmapData { get; set; }
    }

    [Serializable]
    public class ScoresCommandResponse : DefaultResponse
    {
        public ScoresCommandResult Result { get; set; }
        public int Score { get; set; }
    }

    /// <summary>
    /// Wraps the same BootOptimizerDisplayNewItemArgs type that
    /// BootOptimizerDisplayNewItemEventHandler receives.
    /// </summary>
    [Serializable]
    public class BootOptimizerDisplayItemResponse : DefaultResponse
    {
        public BootOptimizerDisplayNewItemArgs Items { get; set; }
    }
    /// <summary>
    /// Payload of BootApplyProgressEventHandler: the current BootOptimizationStage plus a float
    /// progress value whose range this class does not constrain.
    /// </summary>
    [Serializable]
    public class BootOptimizerCommandStatusResponse : DefaultResponse
    {
        public BootOptimizationStage Stage { get; set; }
        public float Progress { get; set; }
    }

    [Serializable]
    public class BootOptimizerHistoryResponse : DefaultResponse
    {
        /// <summary>
        /// Starts with empty lists and LastOptimizedIndex -1, meaning no entry is flagged. The
        /// history constructor chains here, so its Add calls always have lists to append to.
        /// </summary>
        public BootOptimizerHistoryResponse()
        {
            this.HistoryKeys = new List<DateTime>();
            this.HistoryVals = new List<UInt32>();
            this.LastOptimizedIndex = -1;
        }

        /// <summary>
        /// Copies entries in enumeration order. Each key goes to HistoryKeys and Item1 goes to
        /// HistoryVals at the same position, so index i in both lists describes one entry.
        /// </summary>
        public BootOptimizerHistoryResponse(IEnumerable<KeyValuePair<DateTime, Tuple<UInt32, bool>>> history)
            : this()
        {
            // An empty history marks the response Error and keeps the empty defaults. A null
            // history makes Any throw ArgumentNullException before anything is set.
            if (!history.Any())
            {
                Response = EResponse.Error;
                return;
            }

            int counter = 0;
            foreach (KeyValuePair<DateTime, Tuple<UInt32, bool>> entry in history)
            {
                this.HistoryKeys.Add(entry.Key);
                this.HistoryVals.Add(entry.Value.Item1);

                // Records only the first entry, in enumeration order, whose Item2 is true; once
                // the index is no longer negative, later flagged entries are skipped. Flags false,
                // true, true give 1, and all false leaves -1.
                if (entry.Value.Item2 && this.LastOptimizedIndex < 0)
                {
                    this.LastOptimizedIndex = counter;
                }

                counter++;
            }
            // Any non-empty history yields Ok, even one with no flagged entry.
            this.Response = EResponse.Ok;
        }

        public List<DateTime> HistoryKeys { get; set; }
        public List<UInt32> HistoryVals { get; set; }
        /// <summary>
        /// Position in both lists, or -1 when nothing was flagged, so check for -1 before indexing
        /// with it.
        /// </summary>
        public int LastOptimizedIndex { get; set; }

        /// <summary>
        /// Rebuilds a key-to-value map from the two lists. Both setters are public, so the counts
        /// can differ, and in that case an empty dictionary comes back rather than a partial one.
        /// </summary>
        public Dictionary<DateTime, UInt32> GetAsDictonary()
        {
            var result = new Dictionary<DateTime, UInt32>();

            if (this.HistoryKeys.Count == this.HistoryVals.Count)
            {
                for (int i = 0; i < this.HistoryKeys.Count; i++)
                {
                    // Dictionary.Add throws ArgumentException if HistoryKeys holds the same
                    // DateTime twice, and the enumerating constructor does not reject such
                    // duplicates.
                    result.Add(this.HistoryKeys[i], this.HistoryVals[i]);
                }
            }

            return result;
        }
    }

    [Serializable]
    public class BootOptimizerDelayedListResponse : DefaultResponse
    {
        public List<string> Items { get; set; }
    }

    [Serializable]
    public class SettingsGetResponse : DefaultResponse
    {
        public string Value { get; set; }
    }

    [Serializable]
    public class LicenseResponse : DefaultResponse
    {
        /// <summary>
        /// These defaults describe no license: Free product, not available, DateTime.MinValue as
        /// expiration, and empty strings rather than null, so a response that is never filled still
        /// has non-null strings.
        /// </summary>
        public LicenseResponse()
        {
            Product = LicenseProduct.Free;
            Available = false;
            Serial = string.Empty;
            Subscription = string.Empty;
            Expiration = DateTime.MinValue;
            IsBeta = false;
            Username = string.Empty;
            Email = string.Empty;
        }

        public LicenseProduct Product { get; set; }
        public Boolean Available { get; set; }
        public string Serial { get; set; }
        public string Subscription { get; set; }
        public DateTime Expiration { get; set; }
        public Boolean IsBeta { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
    }

    [Serializable]
    public class LicenseFeatureResponse : DefaultResponse
    {
        public LicenseFeatureAvailable Available { get; set; }
    }

    /// <summary>
    /// Time is DateTime.MinValue until it is set, and ShowTimestamp is a separate flag from it.
    /// </summary>
    public class AcpStatusText
    {
        public string Status { get; set; }
        public string StatusText { get; set; }
        public Boolean ShowTimestamp { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>
    /// Public fields with no constructor: strings start null, numbers 0, booleans false and
    /// ExpirationDate DateTime.MinValue until assigned.
    /// </summary>
    public class AcpLicense
    {
        public string Id;
        public string AppId;
        public string Key;
        public string Type;
        public Int32 DeviceLimit;
        public Int32 Runtime;
        public string RuntimeUnit;
        public DateTime ExpirationDate;
        public Int32 Subscription;
        public string SubscriptionType;
        public Boolean IsBetaOtc;
        public Boolean Expired;
    }

    public class AcpUser
    {
        public string FirstName;
        public string LastName;
        public string Email;
        public string Language;
    }

    /// <summary>
    /// Argument passed through BootTimeSystemIsReadyEventHandler.
    /// </summary>
    public class BootTimeSystemIsReadyEventArgs : EventArgs
    {
        /// <summary>
        /// It contains the session id of the subsystem that reported ready state.
        /// </summary>
        public int SessionId { get; set; }
    }

    [Serializable]
    public class ConnectionCreateServiceResponse : DefaultResponse
    {
        public string PipeName { get; set; }
    }

    /// <summary>
    /// Contains information about number of scanned items.
    /// </summary>
    [Serializable]
    public class ScannerStatisticsResponse : DefaultResponse
    {
        /// <summary>
        /// Total number of found items by scanners.
        /// </summary>
        public Int64 TotalFoundItems = 0;

        /// <summary>
        /// Total size (in Bytes) of found items after the scanning was done.
        /// </summary>
        public Int64 TotalFoundSize = 0;

        /// <summary>
        /// Total number of found checked items after different actions from UI.
        /// </summary>
        public Int64 CheckedFoundItems = 0;

        /// <summary>
        /// Total size (in Bytes) of found checked items after different actions from UI.
        /// </summary>
        public Int64 CheckedFoundSize = 0;
    }
}
