/*
 * Defines the command, polling and event contracts for a scanner service, a repair service and a
 * score service. Each service is split into a base command interface, a communication interface
 * that extends it with status polling, and a separate events interface. Scanner query data can be
 * pulled through GetQueryResult or pushed through OnQueryData, and both carry an untyped
 * List<object>. The repair events reuse the scanner delegates, so both services report progress
 * and completion with ScannerProgressEventArgs2.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface {
    #region IScannerService
    /// <summary>
    /// These delegates follow the sender-plus-args pattern, unlike the parameter-only delegates
    /// used by the event interfaces below. Their args wrap lists of overview rows and of item
    /// detail rows.
    /// </summary>
    public delegate void ScannerOverviewDisplayChangedEventHandler(object sender, ScannerDisplayOverviewResponseArgs args);
    public delegate void ScannerDisplayNewItemDetailsEventHandler(object sender, ScannerDisplayItemDetailResponseArgs args);

    public interface IScannerServiceBase2 {
        DefaultResponse StartScan(ScannerStartScanArgs2 args);
        DefaultResponse CancelScan();
        DefaultResponse QueryCategoryResults();
        DefaultResponse QuerySubcategoryItems(ScannerQuerySubcategoryItemsArgs2 args);
        /// <summary>
        /// Checking works at four levels. One Value applies to all categories, a Category and
        /// Subcategory name pair addresses one subcategory or all of its items, and a long Id
        /// addresses one item.
        /// </summary>
        DefaultResponse SetAllCategoryChecked(ScannerQuerySetValuesArgs2 args);
        DefaultResponse SetSubcategoryChecked(ScannerQuerySetSubcategoryValueArgs2 args);
        DefaultResponse SetAllSubcategoryItemsChecked(ScannerQuerySetSubcategoryValueArgs2 args);
        DefaultResponse SetSubcategoryItemChecked(ScannerQuerySetValueArgs2 args);
    }

    /// <summary>
    /// Adds polling on top of the commands. GetStatus returns counts and sizes, and GetQueryResult
    /// returns the untyped query data.
    /// </summary>
    public interface IScannerServiceCommunication2 : IScannerServiceBase2 {
        ScannerStatusResponse2 GetStatus();
        ScannerQueryResultResponse2 GetQueryResult();
    }

    public interface IScannerServiceEvents2 {
        event ScannerProgressEventHandler2 OnProgress;
        /// <summary>
        /// OnInitialized and OnStarted share the parameterless delegate, so a subscriber cannot
        /// tell the two apart by their arguments.
        /// </summary>
        event ScannerStartedEventHandler2 OnInitialized;
        event ScannerFinishedEventHandler2 OnFinished;
        event ScannerStartedEventHandler2 OnStarted;
        event ScannerQueryDataEventHandler2 OnQueryData;
    }
    #endregion

    #region RepairService
    public interface IRepairServiceBase2 {
        DefaultResponse StartRepair(RepairStartRepairArgs2 args);
        DefaultResponse CancelRepair();
    }

    public interface IRepairServiceCommunication2 : IRepairServiceBase2 {
        /// <summary>
        /// Both communication interfaces declare GetStatus with different return types, so one
        /// class that implements both needs an explicit implementation for at least one of them.
        /// </summary>
        RepairStatusResponse2 GetStatus();
    }

    /// <summary>
    /// Unlike the scanner events, this interface has no OnInitialized or OnQueryData.
    /// </summary>
    public interface IRepairServiceEvents2 {
        event ScannerProgressEventHandler2 OnProgress;
        event ScannerFinishedEventHandler2 OnFinished;
        event ScannerStartedEventHandler2 OnStarted;
    }

    #endregion

    /// <summary>
    /// Every member takes no arguments and returns ScoresCommandResponse, including the reset call.
    /// </summary>
    public interface IScoresService
    {
        ScoresCommandResponse GetDiskScore();

        ScoresCommandResponse GetPerformanceScore();

        ScoresCommandResponse GetPrivacyScore();

        ScoresCommandResponse ResetSecondsSinceLastScan();
    }
}
