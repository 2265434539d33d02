/*
 * Turns named series of rate samples into LineGraph items for display, with a shared vertical
 * scale and two rate labels. Setting Graphs rebuilds GraphList in updateGraphs, where the largest
 * sample across all series decides the scale and labels. Each series then gets points spaced 10
 * units apart, its last value formatted as a rate, and a brush picked by position from Colors.
 * Because GraphList, FirstLabel and SecondLabel are plain properties, changes are announced
 * through PropertyChanged via Update.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.ComponentModel;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>
    /// Interaction logic for LineGraphs.xaml
    /// </summary>
    public partial class LineGraphs : UserControl, INotifyPropertyChanged
    {
        public LineGraphs()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default collection of five brushes is one instance shared by every LineGraphs that
        /// never sets Colors; series are colored by their index in Graphs, so the collection needs
        /// an entry per series.
        /// </summary>
        public static readonly DependencyProperty ColorsProperty =
            DependencyProperty.Register(
            "Colors", typeof(ObservableCollection<SolidColorBrush>), typeof(LineGraphs),
            new PropertyMetadata(
            new ObservableCollection<SolidColorBrush>()
            {
                (SolidColorBrush)(new BrushConverter().ConvertFrom("#2ea2f8")),
                (SolidColorBrush)(new BrushConverter().ConvertFrom("#ff8809")),
                (SolidColorBrush)(new BrushConverter().ConvertFrom("#D65035")),
                (SolidColorBrush)(new BrushConverter().ConvertFrom("#6C9CC4")),
                (SolidColorBrush)(new BrushConverter().ConvertFrom("#92C0E1")),
            }));

        public ObservableCollection<SolidColorBrush> Colors
        {
            get { return (ObservableCollection<SolidColorBrush>)GetValue(ColorsProperty); }
            set { SetValue(ColorsProperty, value); }
        }

        public static readonly DependencyProperty GraphsProperty =
            DependencyProperty.Register("Graphs", typeof(ObservableCollection<KeyValuePair<string, double[]>>),
            typeof(LineGraphs), new PropertyMetadata(null, updateGraphs));

        private static void updateGraphs(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Clearing Graphs leaves the previous GraphList in place.
            if (e.NewValue == null) return;
            var graphics = (LineGraphs)d;
            var l = (ObservableCollection<KeyValuePair<string, double[]>>)e.NewValue;

            graphics.GraphList = new ObservableCollection<LineGraph>();

            LineGraph gr;
            PointCollection point;
            var x = 0d;
            var max = 0d;
            var i = 0;

            // Every series must hold at least one value, since Max and Last are called on each
            // array.
            foreach (var g in l)
            {
                if (g.Value.Max() > max)
                    max = g.Value.Max();
            }

            PointCollection scal = graphics.Scale;
            // The scale and labels are rebuilt only when the overall maximum changes; otherwise
            // the existing Scale object is reused for every new graph.
            if (graphics.Scale == null || max != graphics.Scale.Max(p => p.Y))
            {
                scal = new PointCollection();
                scal.Add(new Point(0, 0));
                scal.Add(new Point(0, max));
                graphics.Scale = scal;

                // Labels use B/s up to 1024, KB/s above it and MB/s above 1048576; SecondLabel
                // shows the maximum and FirstLabel half of it, rounded to whole units, so a max of
                // 3,000,000 gives 3 MB/s and 1 MB/s.
                var examp = 1;
                var unit = " B/s";
                if (max > 1024)
                {
                    examp = 1024;
                    unit = " KB/s";
                    if (max > 1024 * 1024)
                    {
                        unit = " MB/s";
                        examp *= 1024;
                    }
                }

                graphics.SecondLabel = Math.Round(max / examp, 0).ToString() + unit;
                graphics.FirstLabel = Math.Round(max / (examp * 2), 0).ToString() + unit;
                graphics.Update("FirstLabel");
                graphics.Update("SecondLabel");

                foreach (var gr1 in graphics.GraphList)
                {
                    gr1.Scale = graphics.Scale;
                }
            }

            foreach (var graph in l)
            {
                x = 0;
                point = new PointCollection();
                foreach (var val in graph.Value)
                {
                    // Y is the raw sample, neither flipped nor scaled; the Scale points carry the
                    // 0..max range alongside.
                    var y = (double)val;
                    point.Add(new Point(x, y));
                    x += 10;
                }

                var currVal = graph.Value.Last();
                // The current value is shown in KB/s unless it is above 1048576, then in MB/s,
                // rounded to two decimals; 512 gives 0.5 KB/s.
                var ex = 1024;
                var un = " KB/s";
                if (currVal > 1024 * 1024)
                {
                    un = " MB/s";
                    ex *= 1024;
                }

                gr = new LineGraph()
                {
                    Name = graph.Key,
                    Points = point,
                    CurrentValue = Math.Round(currVal / ex, 2).ToString() + un,
                    StartPoint = point[0],
                    Scale = scal,
                    Color = graphics.Colors[i],
                };

                graphics.GraphList.Add(gr);
                i++;
            }

            // GraphList was replaced at the start without notification, so listeners see the new
            // collection only when this fires after all graphs are added.
            graphics.Update("GraphList");
        }

        public ObservableCollection<LineGraph> GraphList { get; set; }

        public ObservableCollection<KeyValuePair<string, double[]>> Graphs
        {
            get { return (ObservableCollection<KeyValuePair<string, double[]>>)GetValue(GraphsProperty); }
            set { SetValue(GraphsProperty, value); }
        }

        private PointCollection scale { get; set; }
        /// <summary>
        /// Setting Scale raises PropertyChanged, but the labels do not notify on set, which is why
        /// updateGraphs calls Update for them.
        /// </summary>
        public PointCollection Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
                Update("Scale");
            }
        }

        public string FirstLabel { get; set; }
        public string SecondLabel { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void Update(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Display data for one series; only Points notifies listeners when replaced, and the other
    /// properties are set at creation in updateGraphs.
    /// </summary>
    public class LineGraph : INotifyPropertyChanged
    {
        public string Name { get; set; }

        private PointCollection points { get; set; }
        public PointCollection Points
        {
            get
            {
                return points;
            }
            set
            {
                points = value;
                Update("Points");
            }
        }

        public Point StartPoint { get; set; }
        public PointCollection Scale { get; set; }
        public SolidColorBrush Color { get; set; }
        public string CurrentValue { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void Update(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
