/*
 * A scanner list control exposing three bindable properties: Items (an object, default null),
 * Columns (default 4) and ItemCursor (a string, default Arrow). It also has a handler that
 * repositions a tooltip when it opens.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class OneClickFixScannerList : UserControl
    {
        public OneClickFixScannerList()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(object), typeof(OneClickFixScannerList),
                new PropertyMetadata(null));

        public object Items
        {
            get => GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(int), typeof(OneClickFixScannerList),
                new PropertyMetadata(4));

        public int Columns
        {
            get => (int)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        public static readonly DependencyProperty ItemCursorProperty =
            DependencyProperty.Register("ItemCursor", typeof(string), typeof(OneClickFixScannerList),
                new PropertyMetadata("Arrow"));

        public string ItemCursor
        {
            get => (string)GetValue(ItemCursorProperty);
            set => SetValue(ItemCursorProperty, value);
        }

        /// <summary>
        /// Shifts the opened tooltip right by two thirds of its width, adjusted by its margins, and
        /// up by its height plus 40. For example, width 300, margins 10 and 10, and height 50 give
        /// offsets of 200 and -90. The handler relies on ActualWidth and ActualHeight, which are
        /// measured by the time Opened fires.
        /// </summary>
        private void ToolTip_OnOpened(object sender, RoutedEventArgs e)
        {
            (sender as ToolTip).HorizontalOffset =
                (sender as ToolTip).ActualWidth - (sender as ToolTip).ActualWidth / 3 -
                (sender as ToolTip).Margin.Right + (sender as ToolTip).Margin.Left;

            (sender as ToolTip).VerticalOffset = -(sender as ToolTip).ActualHeight - 40;
        }
    }
}
