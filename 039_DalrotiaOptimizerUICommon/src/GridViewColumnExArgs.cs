/*
 * Carries a column's name, sort direction and search query together as one settable bundle.
 */
using System.Windows;
using System.Windows.Controls;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.UI.Common
{
    public class GridViewColumnExArgs
    {
        public string ColumnName { get; set; }
        public SortDirection ItemOrder { get; set; }
        public string SearchQuery { get; set; }
    }
}
