using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalrotia.Optimizer.UI.ViewModels;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>
    /// Interaction logic for OneClickFixScannerList.xaml
    /// </summary>
    public partial class OneClickFixScannerList : UserControl
    {
        /// <summary>
        /// Items dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            name: "Items",
            propertyType: typeof(object),
            ownerType: typeof(OneClickFixScannerList));

        /// <summary>
        /// Columns dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
            name: "Columns",
            propertyType: typeof(int),
            ownerType: typeof(OneClickFixScannerList),
            typeMetadata: new PropertyMetadata(4));

        /// <summary>
        /// Cursor of each item dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemCursorProperty = DependencyProperty.Register(
            name: "ItemCursor",
            propertyType: typeof(string),
            ownerType: typeof(OneClickFixScannerList),
            typeMetadata: new PropertyMetadata("Arrow"));

        /// <summary>
        /// Constructor. Initialises the Windows components.
        /// </summary>
        public OneClickFixScannerList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a reference to the items.
        /// </summary>
        public object Items
        {
            get
            {
                // Typed as object, so any value can be bound here without a cast in this class.
                return GetValue(ItemsProperty);
            }
            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the amount of columns.
        /// </summary>
        public int Columns
        {
            get
            {
                // Returns 4 when the property was never set.
                return (int)GetValue(ColumnsProperty);
            }
            set
            {
                SetValue(ColumnsProperty, value);
            }
        }


        /// <summary>
        /// Gets or sets the cursor of each item.
        /// </summary>
        public string ItemCursor
        {
            get
            {
                // The cursor is kept as a name string and defaults to "Arrow".
                return (string)GetValue(ItemCursorProperty);
            }
            set
            {
                SetValue(ItemCursorProperty, value);
            }
        }

        /// <summary>
        /// Offsets are set on opening, because ActualWidth and ActualHeight are only known once the
        /// tooltip is measured. For a tooltip 300 wide and 50 high with zero margins, this gives a
        /// horizontal offset of 200 and a vertical offset of -90, so it sits above its anchor with
        /// 40 to spare.
        /// </summary>
        private void ToolTip_OnOpened(object sender, RoutedEventArgs e)
        {
            (sender as ToolTip).HorizontalOffset =
                (sender as ToolTip).ActualWidth - (sender as ToolTip).ActualWidth / 3 - (sender as ToolTip).Margin.Right + (sender as ToolTip).Margin.Left;
            (sender as ToolTip).VerticalOffset = -(sender as ToolTip).ActualHeight - 40;
        }
    }
}
