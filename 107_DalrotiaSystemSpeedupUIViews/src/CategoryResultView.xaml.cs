using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for CategoryResultView.xaml
    /// </summary>
    public partial class CategoryResultView : UserControl
    {
        #region Dependency properties

        /// <summary>
        /// This dependency property is used to force the scrolling back to the top, when the category or subcategory changes
        /// </summary>
        public static readonly DependencyProperty ScrollPositionProperty = DependencyProperty.Register(
            "ScrollPosition", typeof(int), typeof(CategoryResultView), new PropertyMetadata(-1, ChangedScrollPosition));

        /// <summary>
        /// Scroll position and its changed handler
        /// </summary>
        public int ScrollPosition
        {
            get => (int)GetValue(ScrollPositionProperty);

            set => SetValue(ScrollPositionProperty, value);
        }

        /// <summary>
        /// The val(ue) changed handler, scrolls back to the top of the scroll viewer
        /// The scrolling is instantaneous, no animation is used
        /// </summary>
        /// <param name="obj">The object which raised the event</param>
        /// <param name="args">Some extra parameters related to the changes</param>
        public static void ChangedScrollPosition(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Any new integer scrolls to the top; the value only acts as a trigger, so binding a
            // new number per category or subcategory forces the reset.
            if (args.NewValue != null && args.NewValue is int && obj != null)
            {
                (obj as CategoryResultView).ScrollViewer.ScrollToHome();
            }
        }

        #endregion

        #region Constructor

        public CategoryResultView()
        {
            InitializeComponent();
        }

        #endregion

    }
}
