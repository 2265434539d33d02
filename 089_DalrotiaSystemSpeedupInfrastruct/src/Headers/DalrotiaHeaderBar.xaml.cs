/*
 * A user control showing a header bar whose text and foreground brush are exposed as dependency
 * properties for its XAML; beyond building the parts in InitializeComponent, all behavior lives in
 * that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dalrotia.SystemSpeedup.Infrastructure.Headers
{
    /// <summary>
    /// Interaction logic for DalrotiaHeaderBar.xaml
    /// </summary>
    public partial class DalrotiaHeaderBar : UserControl
    {
        /// <summary>
        /// Registered on this control itself, so it hides the inherited Control.Foreground; the
        /// default yellow brush is a single instance shared by every header bar that keeps the
        /// default.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(DalrotiaHeaderBar), new PropertyMetadata(new SolidColorBrush(Colors.Yellow)));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DalrotiaHeaderBar), new PropertyMetadata("Dalrotia Header Bar"));

        [System.ComponentModel.Category("DalrotiaHeaderBar")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        [System.ComponentModel.Category("DalrotiaHeaderBar")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public DalrotiaHeaderBar() : base()
        {
            InitializeComponent();
        }
    }
}
