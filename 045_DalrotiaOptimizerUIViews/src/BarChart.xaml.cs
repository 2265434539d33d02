/*
 * Draws a horizontal bar made of three coloured segments and a filler, with optional text labels
 * on either side. Each of the three numeric dependency properties has a change callback that
 * copies the new value into the matching segment's Width and then recomputes the filler's Width
 * from all three values. After any such callback, the three segment widths plus the filler add up
 * to 100. The two string properties feed the side labels and switch their padding on or off.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>
    /// Interaction logic for BarChart.xaml
    /// </summary>
    public partial class BarChart : UserControl
    {
        public BarChart()
        {
            this.InitializeComponent();
        }

        public double FirstValue
        {
            get { return (double)GetValue(FirstValueProperty); }
            set { SetValue(FirstValueProperty, value); }
        }
        /// <summary>
        /// Registered with changedFirst, so every new value resizes the First segment; the default
        /// of 0.0 does not run the callback.
        /// </summary>
        public static readonly DependencyProperty FirstValueProperty = DependencyProperty.Register(
            "FirstValue",
            typeof(double),
            typeof(BarChart),
            new UIPropertyMetadata(0.0, changedFirst));
        
        /// <summary>
        /// Runs after the new value is stored, so GetRest already sees it: with values 30, 20 and
        /// 10, setting First to 30 gives Empty a width of 40. The cast assumes obj is a BarChart,
        /// which holds when the call comes from the property registered above.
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
        public static readonly DependencyProperty SecondValueProperty = DependencyProperty.Register(
            "SecondValue",
            typeof(double),
            typeof(BarChart),
            new UIPropertyMetadata(0.0,changedSecond));

        /// <summary>
        /// Same steps as changedFirst for the Second segment; Empty is recomputed from all three
        /// values, not only the changed one.
        /// </summary>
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
        public static readonly DependencyProperty ThirdValueProperty = DependencyProperty.Register(
            "ThirdValue",
            typeof(double),
            typeof(BarChart),
            new UIPropertyMetadata(0.0, changedThird));

        /// <summary>
        /// Counterpart for the Third segment; the three callbacks differ only in which element
        /// takes the new width.
        /// </summary>
        public static void changedThird(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as BarChart).Third.Width = (double)args.NewValue;
            (obj as BarChart).Empty.Width = (obj as BarChart).GetRest();
        }


        public string LeftString
        {
            get { return (string)GetValue(LeftStringProperty); }
            set { SetValue(LeftStringProperty, value); }
        }
        public static readonly DependencyProperty LeftStringProperty = DependencyProperty.Register(
            "LeftString",
            typeof(string),
            typeof(BarChart),
            new UIPropertyMetadata(null,changedLeft));

        public static void changedLeft(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as BarChart).labelLeft.Content = args.NewValue;
            // Padding of 5 only when there is text, so a null or empty label adds no space beside
            // the bar.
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
        public static readonly DependencyProperty RightStringProperty = DependencyProperty.Register(
            "RightString",
            typeof(string),
            typeof(BarChart),
            new UIPropertyMetadata(null,changedRight));

        public static void changedRight(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as BarChart).labelRight.Content = args.NewValue;
            // Mirrors changedLeft: padding 5 for non-empty text, 0 for null or empty.
            if (args.NewValue != null && args.NewValue.ToString().Length > 0)
                (obj as BarChart).labelRight.Padding = new Thickness(5);
            else
                (obj as BarChart).labelRight.Padding = new Thickness(0);

        }



        /// <summary>
        /// Width left for the Empty filler on a scale of 100, read from the current property
        /// values; values of 25, 25 and 25 leave 25.
        /// </summary>
        public double GetRest()
        {
            double d = this.FirstValue + this.SecondValue + this.ThirdValue;

            return 100 - d;
        }

    }

}
