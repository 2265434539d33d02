/*
 * Serializable response types return notification results and message lists, plus scanner data
 * arranged as categories, subcategories and items. ScannerCommonData supplies the Checked flag and
 * Name shared by subcategory and item data. ScannerCategoryData holds a list of
 * ScannerSubcategoryData, and the two scanner query responses wrap lists of categories or of
 * items. The two delegates pass those same list types to event handlers.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class NotificationCommandResponse : DefaultResponse
    {

        public NotificationCommandResult Result { get; set; }
    }

    [Serializable]
    public class NotificationMessageResponse : DefaultResponse
    {
        public int SessionId { get; set; }
        /// <summary>
        /// These fields match those of NotificationNewMessageArgs, so a returned message has the
        /// same shape as one that was sent.
        /// </summary>
        public NotificationMessageId MessageId { get; set; }
        public List<string> MessageParams { get; set; }
    }

    [Serializable]
    public class NotificationMessagesResponse : DefaultResponse
    {
        public List<NotificationMessageResponse> Messages { get; set; }
    }

    [Serializable]
    public class ScannerCommonData
    {
        public bool Checked;
        public String Name;
    }

    [Serializable]
    public class ScannerSubcategoryItemData : ScannerCommonData
    {
        public Int64 Id;
        public String Location;
        public Int64 Size;
        public int Type;
        public String Value;
        public int Flags;
        public int Reason;
        public String Warning;
    }

    [Serializable]
    public class ScannerSubcategoryData : ScannerCommonData
    {
        public String Category;
        public Int64 ItemsCount;
        public Int64 ItemsSize;
        public Int64 ItemsChecked;
        public Int64 ItemsCheckedSize;
    }

    /// <summary>
    /// Unlike the subcategory and item types, this derives from DefaultResponse rather than
    /// ScannerCommonData, so it keeps its own Name field.
    /// </summary>
    [Serializable]
    public class ScannerCategoryData : DefaultResponse
    {
        public String Name;
        public List<ScannerSubcategoryData> Subcategories;
    }

    [Serializable]
    public class ScannerQueryCategoriesResultResponse : DefaultResponse
    {
        public List<ScannerCategoryData> Data;
    }

    [Serializable]
    public class ScannerQuerySubcategoriesResultResponse : DefaultResponse
    {
        public List<ScannerSubcategoryItemData> Data;
    }

    /// <summary>
    /// Handlers receive the category list directly instead of a
    /// ScannerQueryCategoriesResultResponse wrapper.
    /// </summary>
    public delegate void ScannerQueryCategoryDataEventHandler(object sender, List<ScannerCategoryData> e);

    public delegate void ScannerQuerySubcategoryDataEventHandler(object sender, List<ScannerSubcategoryItemData> e);
}
