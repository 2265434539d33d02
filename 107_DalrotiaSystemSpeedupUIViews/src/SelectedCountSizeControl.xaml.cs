/*
 * A display control for a selected size and a total count, each with a description text. All four
 * values are dependency properties, so the XAML and callers can bind to them. The sizes and counts
 * are longs that default to zero, and the descriptions default to an empty string.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for SelectedCountSizeControl.xaml
    /// </summary>
    public partial class SelectedCountSizeControl : UserControl
    {
        public long SelectedSize
        {
            get => (long) GetValue(SelectedSizeProperty);
            set => SetValue(SelectedSizeProperty, value);
        }

        public static readonly DependencyProperty SelectedSizeProperty = DependencyProperty.Register(
            nameof(SelectedSize), typeof(long), typeof(SelectedCountSizeControl), new PropertyMetadata(0L));

        /// <summary>
        /// A fixed plain property, not a dependency property, so it never raises change
        /// notifications.
        /// </summary>
        public string DefaultSizeValue => "0.0 B";

        public long TotalCount
        {
            get => (long) GetValue(TotalCountProperty);
            set => SetValue(TotalCountProperty, value);
        }

        public static readonly DependencyProperty TotalCountProperty = DependencyProperty.Register(
            nameof(TotalCount), typeof(long), typeof(SelectedCountSizeControl), new PropertyMetadata(0L));

        public string SelectedSizeDescription
        {
            // Returns the stored value through ToString, which for a string gives back that same
            // text.
            get => GetValue(SelectedSizeDescriptionProperty).ToString();
            set => SetValue(SelectedSizeDescriptionProperty, value);
        }

        public static readonly DependencyProperty SelectedSizeDescriptionProperty = DependencyProperty.Register(
            nameof(SelectedSizeDescription), typeof(string), typeof(SelectedCountSizeControl), new PropertyMetadata("", null));

        public string TotalCountDescription
        {
            get => GetValue(TotalCountDescriptionProperty).ToString();
            set => SetValue(TotalCountDescriptionProperty, value);
        }

        public static readonly DependencyProperty TotalCountDescriptionProperty = DependencyProperty.Register(
            nameof(TotalCountDescription), typeof(string), typeof(SelectedCountSizeControl), new PropertyMetadata("", null));

        public SelectedCountSizeControl()
        {
            InitializeComponent();
        }
    }
}
