/*
 * User control exposing two bindable dependency properties for its markup to display: an integer
 * SmartStatus and a TextColor brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class SmartStatusControl : UserControl
    {

        public int SmartStatus
        {
            get { return (int)GetValue(SmartStatusProperty); }
            set { SetValue(SmartStatusProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the default is 0.
        /// </summary>
        public static readonly DependencyProperty SmartStatusProperty =
            DependencyProperty.Register("SmartStatus", typeof(int), typeof(SmartStatusControl));

        public Brush TextColor
        {
            get { return (Brush)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        /// <summary>
        /// Defaults to null, also without metadata or a change callback, so the code-behind does
        /// not react to changes.
        /// </summary>
        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register("TextColor", typeof(Brush), typeof(SmartStatusControl));


        public SmartStatusControl()
        {
            InitializeComponent();
        }
    }
}
