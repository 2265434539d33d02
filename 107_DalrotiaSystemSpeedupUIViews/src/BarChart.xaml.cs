/*
 * A horizontal bar made of three coloured segments plus an empty filler, with an optional text
 * label on each side. Setting FirstValue, SecondValue or ThirdValue copies the number straight
 * into the width of the First, Second or Third element, and then resizes Empty so that the four
 * widths add up to 100. The change callbacks read the other two values back through GetRest, so
 * they can run in any order. LeftString and RightString fill labelLeft and labelRight, and give
 * each label padding only when it has text.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for BarChart.xaml
    /// </summary>
    public partial class BarChart : UserControl
    {
        #region PROPERTIES

        /// <summary>
        /// The three segment values default to 0.0, so a new chart is a single Empty segment of
        /// width 100.
        /// </summary>
        public static readonly DependencyProperty FirstValueProperty =
            DependencyProperty.Register("FirstValue", typeof(double), typeof(BarChart), new UIPropertyMetadata(0.0, new PropertyChangedCallback(changedFirst)));

        public static readonly DependencyProperty SecondValueProperty =
            DependencyProperty.Register("SecondValue", typeof(double), typeof(BarChart), new UIPropertyMetadata(0.0, new PropertyChangedCallback(changedSecond)));

        public static readonly DependencyProperty ThirdValueProperty =
            DependencyProperty.Register("ThirdValue", typeof(double), typeof(BarChart), new UIPropertyMetadata(0.0, new PropertyChangedCallback(changedThird)));

        /// <summary>
        /// The labels default to null, which leaves them with no content and no padding.
        /// </summary>
        public static readonly DependencyProperty LeftStringProperty =
                   DependencyProperty.Register("LeftString", typeof(string), typeof(BarChart), new UIPropertyMetadata(null, new PropertyChangedCallback(changedLeft)));

        public static readonly DependencyProperty RightStringProperty =
                   DependencyProperty.Register("RightString", typeof(string), typeof(BarChart), new UIPropertyMetadata(null, new PropertyChangedCallback(changedRight)));

        #endregion

        #region METHODS

        public BarChart()
        {
            InitializeComponent();
        }

        #endregion

        #region CALLBACKS

        public double FirstValue
        {
            get { return (double)GetValue(FirstValueProperty); }
            set { SetValue(FirstValueProperty, value); }
        }

        /// <summary>
        /// By the time WPF calls this callback, the new value is already stored, so GetRest sees it
        /// along with the current values of the other two segments.
        /// </summary>
        public static void changedFirst(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as BarChart).First.Width = (double)args.NewValue;
            (obj as BarChart).Empty.Width = (obj as BarChart).GetRest();
        }

        public double SecondValue
        {
            get { return (double)GetValue(SecondValueProperty); }
            set { SetValue(SecondValueProperty, value); }
        }
        public static void changedSecond(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as BarChart).Second.Width = (double)args.NewValue;
            (obj as BarChart).Empty.Width = (obj as BarChart).GetRest();
        }

        public double ThirdValue
        {
            get { return (double)GetValue(ThirdValueProperty); }
            set { SetValue(ThirdValueProperty, value); }
        }
        public static void changedThird(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as BarChart).Third.Width = (double)args.NewValue;
            (obj as BarChart).Empty.Width = (obj as BarChart).GetRest();
        }

        /// <summary>
        /// The value is typed as a string, but the callback passes args.NewValue to the label
        /// unchanged as its Content.
        /// </summary>
        public string LeftString
        {
            get { return (string)GetValue(LeftStringProperty); }
            set { SetValue(LeftStringProperty, value); }
        }
        public static void changedLeft(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as BarChart).labelLeft.Content = args.NewValue;
            // Five units of padding apply only to non-empty text, so a null or "" label takes up
            // no extra room beside the bar.
            if (args.NewValue != null && args.NewValue.ToString().Length > 0)
                (obj as BarChart).labelLeft.Padding = new Thickness(5);
            else
                (obj as BarChart).labelLeft.Padding = new Thickness(0);
        }

        public string RightString
        {
            get { return (string)GetValue(RightStringProperty); }
            set { SetValue(RightStringProperty, value); }
        }

        public static void changedRight(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as BarChart).labelRight.Content = args.NewValue;
            if (args.NewValue != null && args.NewValue.ToString().Length > 0)
                (obj as BarChart).labelRight.Padding = new Thickness(5);
            else
                (obj as BarChart).labelRight.Padding = new Thickness(0);
        }

        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// The remainder is clamped at zero so that Empty never gets a negative width. For example,
        /// 30+25+20=75 gives 25, while 60+30+20=110 gives Max(0,-10)=0.
        /// </summary>
        public double GetRest()
        {
            double value = FirstValue + SecondValue + ThirdValue;

            return System.Math.Max(0, 100 - value);
        }
        #endregion PRIVATE METHODS

    }
}
