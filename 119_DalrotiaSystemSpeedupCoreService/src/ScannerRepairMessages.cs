/*
 * Holds the data carriers for the scanner and repair protocol: command arguments, status and query
 * responses, a category to subcategory to item result tree, and display rows. Commands and events
 * derive from Message or DefaultResponse. The tree node types share ScannerCommonData2 instead,
 * and ScannerCategoryData2 has no base class. Several results and display properties are typed as
 * object, so consumers cast them to their runtime types.
 */
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface {
    #region Command Responses

    [Serializable]
    public class MixpanelCommandResponse : DefaultResponse {
        public MixpanelCommandResult Result { get; set; }
    }

    [Serializable]
    public class UtilsResponse : Message {
        public UtilsResult Result { get; set; }
    }

    /// <summary>
    /// The fields mirror ScannerStatusResponse2, with totals plus the checked share of them. This
    /// type derives from DefaultResponse, while the scanner status derives from Message.
    /// </summary>
    [Serializable]
    public class RepairStatusResponse2 : DefaultResponse {
        public EScannerState2 State;
        public long TotalRepairedItems;
        public long TotalRepairedSize;
        public long CheckedRepairItems;
        public long CheckedRepairSize;
    }

    [Serializable]
    public class RepairStartRepairArgs2 : Message
    {
        /// <summary>
        /// Has the same flag as RepairStartItemsArgs but no item id list.
        /// </summary>
        public bool ScanWasCanceledBefore
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Gives subcategories and items one Checked flag and one Name.
    /// </summary>
    [Serializable]
    public class ScannerCommonData2 {
        public bool Checked;
        public string Name;
    }

    [Serializable]
    public class ScannerSubcategoryItemData2 : ScannerCommonData2 {
        /// <summary>
        /// A long id, the same type that ScannerQuerySetValueArgs2.Id carries to
        /// SetSubcategoryItemChecked.
        /// </summary>
        public long Id;
        public string Location;
        public long Size;
    }

    [Serializable]
    public class ScannerSubcategoryData2 : ScannerCommonData2 {
        /// <summary>
        /// Each subcategory repeats its category's name. Category together with Name matches the
        /// pair sent in the subcategory query and set arguments. ItemsChecked is a count, not a
        /// flag.
        /// </summary>
        public string Category;
        public long ItemsCount;
        public long ItemsSize;
        public long ItemsChecked;
    }

    [Serializable]
    public class ScannerCategoryData2 {
        public string Name;
        /// <summary>
        /// The field has no initializer, so it is null until assigned.
        /// </summary>
        public List<ScannerSubcategoryData2> Subcategories;
    }

    [Serializable]
    public class ScannerStatusResponse2 : Message {
        public EScannerState2 State;
        public long TotalFoundItems;
        public long TotalFoundSize;
        public long CheckedFoundItems;
        public long CheckedFoundSize;
    }

    [Serializable]
    public class ScannerQueryResultResponse2 : DefaultResponse {
        public EScannerState2 State;
        /// <summary>
        /// Elements are object, so a reader must check or cast each entry's runtime type.
        /// </summary>
        public List<object> Data;
    }

    [Serializable]
    public class ScannerStartScanArgs2 : Message {
        public int SessionId;
    }

    [Serializable]
    public class ScannerQuerySubcategoryItemsArgs2 : Message {
        public string Category;
        public string Subcategory;
    }

    [Serializable]
    public class ScannerQuerySetValuesArgs2 : Message {
        /// <summary>
        /// SetAllCategoryChecked applies this single flag to everything.
        /// </summary>
        public bool Value;
    }

    /// <summary>
    /// SetSubcategoryChecked and SetAllSubcategoryItemsChecked both use this type.
    /// </summary>
    [Serializable]
    public class ScannerQuerySetSubcategoryValueArgs2 : Message {
        public string Category;
        public string Subcategory;
        public bool Value;
    }

    [Serializable]
    public class ScannerQuerySetValueArgs2 : Message {
        public long Id;
        public bool Value;
    }

    #endregion

    #region Event Arguments

    [Serializable]
    public class ScannerProgressEventArgs2 : Message {
        /// <summary>
        /// Counts are int and sizes are long. The initializers make any value that is never set
        /// read as 0. OnFinished reuses this type for the final figures.
        /// </summary>
        public int TotalCount = 0;
        public int SelectedCount = 0;
        public long TotalSize = 0;
        public long SelectedSize = 0;
    }

    [Serializable]
    public class ScannerQueryDataEventArgs2 : Message {
        public List<object> Result;
    }

    #endregion

    #region Command state responses

    [Serializable]
    public class ScannerCommandStatusResponse : DefaultResponse
    {
        public int Count { get; set; }

        public long Size { get; set; }
    }

    [Serializable]
    public class ScannerDisplayItemDetailResponse : DefaultResponse
    {
        /// <summary>
        /// Every property except Size is object, so consumers cast it. Id is object here but long
        /// in ScannerSubcategoryItemData2.
        /// </summary>
        public object Id
        {
            get;
            set;
        }

        public object Category
        {
            get;
            set;
        }

        public object Subcategory
        {
            get;
            set;
        }

        public object Name
        {
            get;
            set;
        }

        public object Location
        {
            get;
            set;
        }

        public long Size
        {
            get;
            set;
        }

        public object Checked
        {
            get;
            set;
        }

        public object IsSelected
        {
            get;
            set;
        }

        public object ItemType
        {
            get;
            set;
        }

        /// <summary>
        /// These hold a location and name next to Location and Name, so the two pairs can differ
        /// for one item.
        /// </summary>
        public object OriginalLocation
        {
            get;
            set;
        }

        public object OriginalName
        {
            get;
            set;
        }
    }


    [Serializable]
    public class ScannerDisplayOverviewResponse : DefaultResponse
    {
        public object Category
        {
            get;
            set;
        }

        public object Subcategory
        {
            get;
            set;
        }

        /// <summary>
        /// ItemSize is long, but ItemCount is object and has to be cast.
        /// </summary>
        public long ItemSize
        {
            get;
            set;
        }

        public object ItemCount
        {
            get;
            set;
        }
    }

    #endregion


    [Serializable]
    public class ScannerDisplayOverviewResponseArgs : Message
    {
        /// <summary>
        /// This wraps the list that ScannerOverviewDisplayChangedEventHandler delivers.
        /// ScannerDisplayItemDetailResponseArgs plays the same role for the detail handler.
        /// </summary>
        public List<ScannerDisplayOverviewResponse> Response
        {
            get;
            set;
        }
    }

    [Serializable]
    public class ScannerDisplayItemDetailResponseArgs : Message
    {
        public List<ScannerDisplayItemDetailResponse> Items
        {
            get;
            set;
        }
    }

    [Serializable]
    public class ScannerExcludeItemsArgs : Message
    {
        /// <summary>
        /// The ids are object, unlike the long ids used by the set-checked arguments.
        /// </summary>
        public List<object> ItemsIds
        {
            get;
            set;
        }
    }

    [Serializable]
    public class ScannerGetScoreResponseArgs : Message
    {
        public int Score
        {
            get;
            set;
        }
    }
   

    #region RepairServiceCommandState

    /// <summary>
    /// Has the same Count and Size shape as ScannerCommandStatusResponse.
    /// </summary>
    [Serializable]
    public class RepairCommandStatusResponse : DefaultResponse
    {
        public int Count { get; set; }

        public long Size { get; set; }
    }

    #endregion


}
