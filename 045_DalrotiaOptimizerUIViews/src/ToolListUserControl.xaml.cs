using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dalrotia.Optimizer.UI.ViewModels;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>
    /// Interaction logic for ToolList.xaml
    /// </summary>
    public partial class ToolList : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Tools title dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            name: "Title",
            propertyType: typeof(string),
            ownerType: typeof(ToolList),
            typeMetadata: new PropertyMetadata("NO_TITLE"));

        /// <summary>
        /// Tools icon code dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            name: "Icon",
            propertyType: typeof(char),
            ownerType: typeof(ToolList),
            typeMetadata: new PropertyMetadata('E'));

        /// <summary>
        /// Tools items dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            name: "Items",
            propertyType: typeof(List<ToolInfo>),
            ownerType: typeof(ToolList));

        #endregion

        /// <summary>
        /// Constructor. Initialises the Windows components.
        /// </summary>
        public ToolList()
        {
            InitializeComponent();
        }

        #region Absolute Properties

        /// <summary>
        /// Gets or sets the string title for the tools group.
        /// </summary>
        public string Title
        {
            get
            {
                // Shows "NO_TITLE" when no title was set.
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the char icon code for the tools group.
        /// </summary>
        public char Icon
        {
            get
            {
                // Defaults to 'E' when no icon code is given.
                return (char)GetValue(IconProperty);
            }
            set
            {
                SetValue(IconProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a reference to the tools list.
        /// </summary>
        public List<ToolInfo> Items
        {
            get
            {
                // No default is registered, so this is null until a list is assigned.
                return (List<ToolInfo>)GetValue(ItemsProperty);
            }
            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Computed only once, on Loaded. Later resizing does not change the margin.
        /// </summary>
        private void ToolList_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Any sender that is not a ToolList is ignored.
            ToolList toolList = sender as ToolList;
            if (toolList != null)
            {
                // Below 420 wide, the list is pulled left by the shortfall. At 380 wide, the left
                // margin is -40.
                if (toolList.ActualWidth < 420)
                {
                    toolList.itemsTools.Margin = new Thickness(toolList.ActualWidth - 420, 0, 0, 0);
                }
                else
                {
                    // At 420 or wider, any earlier negative margin is reset.
                    toolList.itemsTools.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }
    }
}
