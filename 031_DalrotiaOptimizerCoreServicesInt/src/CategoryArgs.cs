/*
 * Builds the category-scoped request messages. CategoryArgs holds a category and subcategory pair,
 * and the derived types add an export file name, a checked value, a text filter or a single item
 * id.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CategoryArgs : DefaultArgs
    {
        public string Category;
        public string Subcategory;
    }

    [Serializable]
    public class ExportCategoryItemsArgs : CategoryArgs
    {
        /// <summary>
        /// It defaults to an empty string rather than null.
        /// </summary>
        public string ExportFileName = "";
    }

    [Serializable]
    public class SetCategoryCheckedArgs : CategoryArgs
    {
        public bool Value;
    }

    /// <summary>
    /// This inherits Category, Subcategory and Value, and adds a Contains filter that defaults to
    /// empty.
    /// </summary>
    [Serializable]
    public class SetCategoryItemsCheckedArgs : SetCategoryCheckedArgs
    {
        public string Contains = "";
    }

    [Serializable]
    public class SetItemCheckedArgs : CategoryArgs
    {
        public int ItemContent;
        public long Id;
        public bool Value;
    }

    /// <summary>
    /// This derives from DefaultArgs, not CategoryArgs. It selects items by a property name and
    /// value pair instead of by category.
    /// </summary>
    [Serializable]
    public class SetItemsCheckedArgs : DefaultArgs
    {
        public int ItemContent;
        public bool IsChecked;

        public string PropertyName;

        public string PropertyValue;
    }
}
