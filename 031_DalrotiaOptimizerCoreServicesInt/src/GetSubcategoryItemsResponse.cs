/*
 * Serializable result model for scanned items, grouped as category, subcategory and item.
 * ResultItemsCommonData gives every row a checked state, a default checked state and a caption.
 * ResultItem adds an Id and a warning, and the file, registry, database and startup rows extend it
 * with their own fields. Items come back either as base ResultItem references with a
 * ResultItemType or as a list typed by T. The remaining replies carry counts and sizes of selected
 * items, per-backend summaries and totals of check changes.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class ResultItemsCommonData
    {
        /// <summary>
        /// Checked and DefaultChecked are separate fields, so changing one leaves the other as it
        /// is; both are false in a new instance.
        /// </summary>
        public bool Checked;
        public bool DefaultChecked;
        public string Caption;

        public ResultItemsCommonData()
        {
        }
    }

    [Serializable]
    public class ResultItem: ResultItemsCommonData
    {
        public Int64 Id;

        public string Warning;

        public ResultItem()
        {
        }


    }

    [Serializable]
    public class FileResultItem: ResultItem
    {
        public Int64 Size;

        public string Path;

        public string FileName;

        public FileResultItem()
        {
        }
    }

    [Serializable]
    public class RegistryResultItem: ResultItem
    {
        public string Item;
        public string Key;

        public RegistryResultItem()
        {
        }
    }

    [Serializable]
    public class DatabaseResultItem: ResultItem
    {
        public string Database;
        public string Value;
        public long Size;

        public DatabaseResultItem()
        {
        }
    }

    [Serializable]
    public class StartupResultItem : ResultItem
    {
        public string Name { get; set; }
        public string Publisher { get; set; }
        public BootStoreItemState CurrentStatus { get; set; }
        public BootStoreItemState NewStatus { get; set; }
    }

    [Serializable]
    public class ResultSubcategory: ResultItemsCommonData
    {
        public string Category;
        public string Subcategory;
        public long ItemsCount;
        public long ItemsSize;

        public long ItemsChecked;
        public long ItemsCheckedSize;

        public string Warning;

        public ResultSubcategory()
        {
        }
    }

    [Serializable]
    public class ResultCategory
    {
        public string CategoryName;
        /// <summary>
        /// Starts null; the constructor does not create the list.
        /// </summary>
        public List<ResultSubcategory> Subcategories;

        public ResultCategory()
        {
        }
    }

    [Serializable]
    public class QueryCategoriesResponse: DefaultResponse
    {
        public List<ResultCategory> Categories;
    }

    [Serializable]
    public class QuerySubcategoryItemsResponse: DefaultResponse
    {
        public ResultItemType ItemType;
        /// <summary>
        /// Items holds base ResultItem references, and the entries may be any of the subclasses
        /// above; ItemType travels beside them in the same reply.
        /// </summary>
        public List<ResultItem> Items;
    }

    /// <summary>
    /// The same reply with Items typed by T, so no cast from ResultItem is needed.
    /// </summary>
    [Serializable]
    public class QuerySubcategoryItemsResponseByType<T>: DefaultResponse
    {
        public List<T> Items;
    }

    [Serializable]
    public class StatusQueryItemsResponse: DefaultResponse
    {
        public ResultItemType ItemType;
    }

    [Serializable]
    public class GetSelectedInfoResponse: DefaultResponse
    {
        public Int64 ItemsCount;
        public Int64 ItemsSize;
    }

    [Serializable]
    public class BackendSummary
    {
        public string Backend { get; set; }
        public long Checked;
        public long Count;
        public long SelectedFileSize;
        public long TotalFileSize;
    }

    [Serializable]
    public class CleanerBackendSummary: DefaultResponse
    {
        /// <summary>
        /// One summary per backend; the list starts null.
        /// </summary>
        public List<BackendSummary> BackendSummaries { get; set; }
    }

    [Serializable]
    public class SetItemsCheckedResponse: DefaultResponse
    {
        public long ChangedCount;
        public long ChangedSize;
    }
}
