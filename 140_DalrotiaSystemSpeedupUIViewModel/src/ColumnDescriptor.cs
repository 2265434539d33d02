/*
 * Holds one column's settings as plain settable properties: header text and header template, a
 * display member name, a cell template and a column name, none checked here.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    using System.Windows;
    using System.Windows.Controls;

    using Dalrotia.SystemSpeedup.UI.Common;

    public class ColumnDescriptor
    {
        public string HeaderText{get;set;}
        public string DisplayMember { get; set; }
        public DataTemplate CellTemplate { get; set; }

        public DataTemplate HeaderTemplate { get; set; }

        public string ColumnName { get; set; }
    }
}
