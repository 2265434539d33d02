/*
 * A user control drawn as a callout: a rectangle whose lower edge has a triangular tip pointing at
 * another element, the ActivatingElement. The outline is kept in the Points property, which stays
 * null until initializePoints rebuilds it each time the activating element changes size. That
 * subscription is made once in OnApplyTemplate, for whatever FrameworkElement is set at that
 * moment, so ActivatingElement has to be assigned before the template is applied. PointerWidth and
 * ContentGapSize shape the tip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Dalrotia.SystemSpeedup.Infrastructure.Common;

namespace Dalrotia.SystemSpeedup.Infrastructure.Popups
{
    /// <summary>
    /// Interaction logic for TippedPopup.xaml
    /// </summary>
    public partial class TippedPopup : UserControl,IActivatingElement
    {
        public static readonly DependencyProperty EffectProperty = DependencyProperty.Register("Effect",typeof(Effect),typeof(TippedPopup),new PropertyMetadata(null));
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Category("TippedPopup")]
        [System.ComponentModel.Description("Die Punkte für den Rahmen dieser Control(werden dynamisch generiert).")]
        public System.Windows.Media.PointCollection Points
        {
            get { return (System.Windows.Media.PointCollection) GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        public static readonly DependencyProperty ActivatingElementProperty = DependencyProperty.Register("ActivatingElement",typeof(object), typeof(TippedPopup), new PropertyMetadata(null));
        
        /// <summary>
        /// Width of the tip's base; half of it lies on each side of the tip's X position.
        /// </summary>
        public static readonly DependencyProperty PointerWidthProperty = DependencyProperty.Register("PointerWidth", typeof(double), typeof(TippedPopup), new PropertyMetadata(30.0));

        [System.ComponentModel.Category("TippedPopup")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public double ContentGapSize
        {
            get { return (double) GetValue(ContentGapSizeProperty); }
            set { SetValue(ContentGapSizeProperty, value); }
        }
        /// <summary>
        /// Height of the strip below the rectangle body that is reserved for the tip; the body ends
        /// at Height minus this value.
        /// </summary>
        public static readonly DependencyProperty ContentGapSizeProperty = DependencyProperty.Register("ContentGapSize",typeof(double),typeof(TippedPopup), new PropertyMetadata(15.0));
        
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points",typeof(System.Windows.Media.PointCollection),typeof(TippedPopup),new PropertyMetadata(null));

        [System.ComponentModel.Category("TippedPopup")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public double PointerWidth
        {
            get
            {
                return (double)GetValue(PointerWidthProperty);
            }
            set
            {
                SetValue(PointerWidthProperty, value);
            }
        }

        [System.ComponentModel.Category("TippedPopup")]
        [System.ComponentModel.Description("Das Ui-Element, auf das der \"Tip\" zeigen soll.")]
        public object ActivatingElement
        {
            get { return GetValue(ActivatingElementProperty); }
            set { SetValue(ActivatingElementProperty,value); }
        }

        [System.ComponentModel.Category("TippedPopup")]
        [System.ComponentModel.Description("Die Dokumentation wird später erstellt.")]
        public Effect Effect
        {
            get { return (Effect) GetValue(EffectProperty); }
            set { SetValue(EffectProperty,value); }
        }

        public TippedPopup() : base()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (this.ActivatingElement is FrameworkElement element)
            {
                element.SizeChanged += m_activatingElement_SizeChanged;
            }

        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        private void m_activatingElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.initializePoints();
        }

        /// <summary>
        /// Null when ActivatingElement is not a FrameworkElement; initializePoints uses it without
        /// a check and is reached only through that element's SizeChanged event.
        /// </summary>
        private FrameworkElement m_activatingElement
        {
            get { return this.ActivatingElement as FrameworkElement; }
        }
        /// <summary>
        /// Builds a closed polygon clockwise from the top left: across the top, down the right side
        /// to the body bottom, left to the tip base, out to the tip, back to the body bottom, and
        /// up the left side. It reads Width and Height, so the outline follows the explicitly set
        /// size. Example: Width 200, Height 100, gap 15, pointer 30, tip X 80 gives a body bottom
        /// at y 85 and a tip base from (95,85) to (65,85).
        /// </summary>
        private void initializePoints()
        {
            // Horizontal centre of the activating element, placed 2 units above the top of its
            // margin, converted into this control's coordinates.
            Point activationElementCenter = m_activatingElement.TranslatePoint(new Point(m_activatingElement.ActualWidth / 2, -m_activatingElement.Margin.Top-2), this);

            Point[] points = new[]
            {
                new Point(0, 0),
                new Point(this.Width, 0),
                new Point(this.Width, this.Height - this.ContentGapSize),
                new Point(activationElementCenter.X + this.PointerWidth/2, this.Height-this.ContentGapSize),
                activationElementCenter,
                new Point(activationElementCenter.X-this.PointerWidth/2,this.Height-this.ContentGapSize),
                new Point(0, this.Height-this.ContentGapSize),
                new Point(0, 0)
            };

            this.Points = new PointCollection(points);
        }
    }

    
}
