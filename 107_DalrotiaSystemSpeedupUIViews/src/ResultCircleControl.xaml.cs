/*
 * Holds the state of a circle-style result control as five WPF dependency properties: a name, a
 * percentage, a symbol, a title and text. The control's visuals are defined in the XAML half of
 * the partial class. Each CLR property only forwards to GetValue and SetValue, so bindings and
 * styles see the same values as code does. All five registrations share one static change
 * callback.
 */
namespace Dalrotia.SystemSpeedup.UI.Views
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class ResultCircleControl
    {
        /// <summary>
        /// Unlike the three string properties below, which default to null, this one starts as an
        /// empty string.
        /// </summary>
        public static readonly DependencyProperty ObjectNameProperty = DependencyProperty.Register("ObjectName", typeof(string), typeof(ResultCircleControl), new PropertyMetadata("", ChangedProperty));
        /// <summary>
        /// The default must be a double literal, because a default whose type differs from the
        /// registered type makes Register throw; an unset control reports 360.0.
        /// </summary>
        public static readonly DependencyProperty PercentProperty = DependencyProperty.Register("Percent", typeof(double), typeof(ResultCircleControl), new PropertyMetadata(360.0, ChangedProperty));
        public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register("Symbol", typeof(string), typeof(ResultCircleControl), new UIPropertyMetadata(null, ChangedProperty));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ResultCircleControl), new UIPropertyMetadata(null, ChangedProperty));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ResultCircleControl), new UIPropertyMetadata(null, ChangedProperty));


        public ResultCircleControl()
        {
            this.InitializeComponent();
        }

        #region dependency properties

        public string ObjectName
        {
            get { return (string)GetValue(ObjectNameProperty); }
            set { SetValue(ObjectNameProperty, value); }
        }
        
        public double Percent
        {
            get { return (double)GetValue(PercentProperty); }
            set { SetValue(PercentProperty, value); }
        }
        
        public string Symbol
        {
            get { return (string)GetValue(SymbolProperty); }
            set { SetValue(SymbolProperty, value); }
        }
        
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// WPF calls this after any of the five properties changes its effective value, and obj is
        /// the control instance.
        /// </summary>
        public static void ChangedProperty(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
        #endregion
    }
}
