/*
 * Turns named series of rates into bindable line graphs that share one vertical scale. Setting
 * Graphs runs updateGraphs, which finds the largest value across all series. When that maximum
 * changes, it rebuilds Scale and the two axis labels. It then makes one LineGraph per series,
 * holding the points, a colour chosen by position and the formatted last value. GraphList,
 * FirstLabel and SecondLabel are plain properties, so updateGraphs raises PropertyChanged for them
 * itself after assigning them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for LineGraphs.xaml
    /// </summary>
    public partial class LineGraphs : INotifyPropertyChanged
    {
        /// <summary>
        /// This default collection is one instance shared by every LineGraphs that uses the
        /// default. Series are coloured by position, so Graphs may hold at most as many series as
        /// Colors has brushes.
        /// </summary>
        public static readonly DependencyProperty ColorsProperty =
            DependencyProperty.Register("Colors", typeof(ObservableCollection<SolidColorBrush>),
            typeof(LineGraphs), new PropertyMetadata(
                new ObservableCollection<SolidColorBrush>
                {
                    (SolidColorBrush) new BrushConverter().ConvertFrom("#2ea2f8"),
                    (SolidColorBrush) new BrushConverter().ConvertFrom("#ff8809"),
                    (SolidColorBrush) new BrushConverter().ConvertFrom("#D65035"),
                    (SolidColorBrush) new BrushConverter().ConvertFrom("#6C9CC4"),
                    (SolidColorBrush) new BrushConverter().ConvertFrom("#92C0E1")
                }));

        public static readonly DependencyProperty GraphsProperty =
            DependencyProperty.Register("Graphs", typeof(ObservableCollection<KeyValuePair<string, double[]>>),
                typeof(LineGraphs), new PropertyMetadata(null, updateGraphs));

        public LineGraphs()
        {
            InitializeComponent();
        }

        public ObservableCollection<SolidColorBrush> Colors
        {
            get { return (ObservableCollection<SolidColorBrush>)GetValue(ColorsProperty); }
            set { SetValue(ColorsProperty, value); }
        }

        public ObservableCollection<KeyValuePair<string, double[]>> Graphs
        {
            get { return (ObservableCollection<KeyValuePair<string, double[]>>)GetValue(GraphsProperty); }
            set { SetValue(GraphsProperty, value); }
        }

        private static void updateGraphs(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting Graphs to null leaves the current graphs and labels as they are.
            if (e.NewValue == null)
                return;

            LineGraphs context = (LineGraphs)d;
            ObservableCollection<KeyValuePair<string, double[]>> graphs = (ObservableCollection<KeyValuePair<string, double[]>>)e.NewValue;

            context.GraphList = new ObservableCollection<LineGraph>();
            LineGraph graph;
            PointCollection Points;
            double currentX = 0;
            double scaleY = 0;
            int index = 0;

            // scaleY starts at 0, so the shared maximum is never below 0. Each series must have at
            // least one value, because Max, Last and Points[0] need one.
            foreach (var item in graphs)
            {
                if (item.Value.Max() > scaleY)
                    scaleY = item.Value.Max();
            }

            // The scale and labels are rebuilt only on the first run or when the shared maximum
            // differs from the stored one.
            PointCollection scale = context.Scale;
            if (context.Scale == null || scaleY != context.Scale.Max(p => p.Y))
            {
                scale = new PointCollection();
                scale.Add(new Point(0, 0));
                scale.Add(new Point(0, scaleY));


                context.Scale = scale;

                // Labels use binary units: above 1024 the value is divided by 1024 for KB/s, and
                // above 1048576 by 1048576 for MB/s. For example, scaleY 3,000,000 gives
                // SecondLabel 3 MB/s (2.86 rounded) and FirstLabel, the half-way mark, 1 MB/s
                // (1.43 rounded).
                int factor = 1;
                string unit = " B/s";

                if (scaleY > 1024)
                {
                    factor = 1024;
                    unit = " KB/s";

                    if (scaleY > 1048576)
                    {
                        unit = " MB/s";
                        factor = factor * 1024;
                    }
                }

                context.SecondLabel = Math.Round(scaleY / factor, 0).ToString() + unit;
                context.FirstLabel = Math.Round(scaleY / (factor * 2), 0).ToString() + unit;
                context.Update("FirstLabel");
                context.Update("SecondLabel");

                foreach (var item in context.GraphList)
                {
                    item.Scale = context.Scale;
                }

            }

            foreach (var item in graphs)
            {
                currentX = 0;
                Points = new PointCollection();

                // X advances by 10 per sample, and Y is the raw, unscaled value.
                foreach (var value in item.Value)
                {
                    Points.Add(new Point(currentX, value));
                    currentX += 10; //informative X
                }

                // The current value is the last sample, shown in KB/s unless it is above 1048576,
                // then in MB/s, rounded to two decimals. For example, 1536 shows as 1.5 KB/s.
                double currValue = item.Value.Last();
                int divider = 1024;
                string unit = " KB/s";

                if (currValue > 1048576)
                {
                    unit = " MB/s";
                    divider = divider * 1024;
                }

                graph = new LineGraph
                {
                    Name = item.Key,
                    Points = Points,
                    CurrentValue = Math.Round(currValue / divider, 2).ToString() + unit,
                    StartPoint = Points[0],
                    Scale = scale,
                    Color = context.Colors[index]
                };

                context.GraphList.Add(graph);

                index++;
            }
           
            // Raised only after every graph is added, so bindings see the complete list.
            context.Update("GraphList");
        }

        public ObservableCollection<LineGraph> GraphList { get; set; }
        private PointCollection scale { get; set; }

        public PointCollection Scale
        {
            get { return scale; }
            set { scale = value; Update("Scale"); }
        }


        /// <summary>
        /// Setting these does not notify; updateGraphs raises the change after writing both labels.
        /// </summary>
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
    /// One series for binding: its name, points, start point, shared scale, colour and formatted
    /// last value. Only Points raises PropertyChanged; the other properties are set once in
    /// updateGraphs before the graph is added to the list.
    /// </summary>
    public class LineGraph : INotifyPropertyChanged
    {
        public string Name { get; set; }
        private PointCollection points { get; set; }
        public PointCollection Points
        {
            get { return points; }
            set { points = value; Update("Points"); }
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
