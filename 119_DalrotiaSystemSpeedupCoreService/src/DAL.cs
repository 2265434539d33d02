/*
 * Declares the shared event delegates, enums, mode constants and small message types that the
 * scanner and repair service contracts use. The four delegates fix the callback shapes: start
 * callbacks carry nothing, while progress and finish callbacks receive the same progress
 * arguments. Every message class derives from Message, and the classes and enums are marked
 * Serializable.
 */
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface {
    #region Scanner Events

    [Serializable]
    public class ScannerFinishedEventArgs : Message {

    }


    

    #endregion

    #region Scanner & Repair Events

    /// <summary>
    /// The finished handler takes the same ScannerProgressEventArgs2 as the progress handler, so
    /// the final totals arrive in the same shape as the progress updates.
    /// </summary>
    public delegate void ScannerProgressEventHandler2(ScannerProgressEventArgs2 e);
    public delegate void ScannerStartedEventHandler2();
    public delegate void ScannerFinishedEventHandler2(ScannerProgressEventArgs2 e);
    public delegate void ScannerQueryDataEventHandler2(ScannerQueryDataEventArgs2 e);

    #endregion


    #region Repair Events / Methods

    [Serializable]
    public class RepairStartItemsArgs : Message
    {
        /// <summary>
        /// Item ids here are int, while ScannerQuerySetValueArgs2.Id and
        /// ScannerSubcategoryItemData2.Id are long.
        /// </summary>
        public List<int> ItemId
        {
            get;
            set;
        }

        public bool ScanWasCanceledBefore {
            get; set;
        }
    }

    #endregion


    #region State

    [Serializable]
    public enum EScannerState2 {
        Idle,
        Busy
    }
    #endregion

    [Serializable]
    public enum MixpanelCommandResult {
        Success,
        Error
    }

    [Serializable]
    public enum UtilsResult {
        Success,
        Failed
    }

    # region Scanner Service communication
    /// <summary>
    /// Scan modes are strings rather than enum members. The fields are static and not readonly, so
    /// an assignment anywhere changes the value that every reader sees.
    /// </summary>
    public static class ScannerScanModeValue {
        public static string Quick = "0";
        public static string Full = "1";
    }

    public class ExclusionListConsts
    {
        public ExclusionListConsts() { }           
    }

    #endregion

}
