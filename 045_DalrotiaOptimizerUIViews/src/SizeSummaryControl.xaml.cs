/*
 * Shows a selected and a total figure, either as file sizes or as formatted item counts. Both long
 * properties share OnSizeChanged, which writes straight into the txtSelectedSize or txtTotalSize
 * TextBlock. Text is refreshed only when a size changes, so UseItemsInsteadSize and
 * ItemCountFormat must be set before the sizes.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Styles.Standard;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>
    /// Interaction logic for SizeSummaryControl.xaml
    /// </summary>
    public partial class SizeSummaryControl : UserControl
    {
        /// <summary>
        /// The default is boxed as long (0L). WPF checks that a default matches the registered
        /// type, and a boxed int 0 would fail registration.
        /// </summary>
        public static readonly DependencyProperty SelectedSizeProperty = DependencyProperty.Register("SelectedSize", typeof(long), typeof(SizeSummaryControl), new PropertyMetadata(0L as Object, OnSizeChanged));
        public static readonly DependencyProperty TotalSizeProperty = DependencyProperty.Register("TotalSize", typeof(long), typeof(SizeSummaryControl), new PropertyMetadata(0L as Object, OnSizeChanged));
        /// <summary>
        /// The description properties have no change callback, so their values reach the UI only
        /// through bindings.
        /// </summary>
        public static readonly DependencyProperty SelectedSizeDescriptionProperty = DependencyProperty.Register("SelectedSizeDescription", typeof(String), typeof(SizeSummaryControl), new PropertyMetadata("" as Object, null));
        public static readonly DependencyProperty TotalSizeDescriptionProperty = DependencyProperty.Register("TotalSizeDescription", typeof(String), typeof(SizeSummaryControl), new PropertyMetadata("" as Object, null));
        public static readonly DependencyProperty UseItemsInsteadSizeProperty = DependencyProperty.Register("UseItemsInsteadSize", typeof(bool), typeof(SizeSummaryControl), new PropertyMetadata(false));
        /// <summary>
        /// The format is passed to String.Format with the count as argument {0}. For example, "{0}
        /// items" with 12 gives "12 items".
        /// </summary>
        public static readonly DependencyProperty ItemCountFormatProperty = DependencyProperty.Register("ItemCountFormat", typeof(String), typeof(SizeSummaryControl), new PropertyMetadata("{0}"));

        public bool UseItemsInsteadSize
        {
            get
            {
                return (bool)GetValue(UseItemsInsteadSizeProperty);
            }
            set
            {
                SetValue(UseItemsInsteadSizeProperty, value);
            }
        }

        public string ItemCountFormat
        {
            get
            {
                return (string)GetValue(ItemCountFormatProperty);
            }
            set
            {
                SetValue(ItemCountFormatProperty, value);
            }
        }

        public Int64 SelectedSize
        {
            get
            {
                return (Int64)GetValue(SelectedSizeProperty);
            }
            set
            {
                SetValue(SelectedSizeProperty, value);
            }
        }

        public String SelectedSizeDescription
        {
            get
            {
                // ToString is called on the stored value, so a null description makes this getter
                // throw.
                return GetValue(SelectedSizeDescriptionProperty).ToString();
            }
            set
            {
                SetValue(SelectedSizeDescriptionProperty, value);
            }
        }

        public Int64 TotalSize
        {
            get
            {
                return (Int64)GetValue(TotalSizeProperty);
            }
            set
            {
                SetValue(TotalSizeProperty, value);
            }
        }

        public String TotalSizeDescription
        {
            get
            {
                return GetValue(TotalSizeDescriptionProperty).ToString();
            }
            set
            {
                SetValue(TotalSizeDescriptionProperty, value);
            }
        }

        public SizeSummaryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WPF calls this only when the new value differs from the old one. A size left at its
        /// default 0 therefore never writes its TextBlock.
        /// </summary>
        static void OnSizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SizeSummaryControl summaryControl = obj as SizeSummaryControl;

            if (summaryControl != null && args.NewValue != null)
            {
                if (summaryControl.UseItemsInsteadSize)
                {
                    // The changed property's name picks the target. Any property other than
                    // SelectedSize, which in practice means TotalSize, goes to txtTotalSize.
                    TextBlock txtSize = "SelectedSize".Equals(args.Property.Name) ? summaryControl.txtSelectedSize : summaryControl.txtTotalSize;
                    // The current ItemCountFormat is read at change time, so the count 12 with the
                    // default "{0}" shows "12".
                    txtSize.Text = String.Format(summaryControl.ItemCountFormat, args.NewValue);
                }
                else
                {
                    TextBlock txtSize = "SelectedSize".Equals(args.Property.Name) ? summaryControl.txtSelectedSize : summaryControl.txtTotalSize;
                    // The converter is created and called directly with invariant culture and null
                    // target type and parameter, and its result is cast to string.
                    txtSize.Text = (string)new FileSizeConverter().Convert(args.NewValue, null, null, CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
