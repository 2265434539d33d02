/*
 * Computes two outline geometries and publishes them as FormGeometry and ClipGeometry. The outline
 * is a rounded rectangle that can carry a downward arrow. UpdateGeometry sizes it from the
 * rendered size minus the glow margin, pushes that size and the arrow settings into one
 * ShapeCalculator, and parses the path string it returns. Geometry is rebuilt after every resize
 * and whenever CornerRadius, ArrowWidth, ArrowHeight or ArrowPositionX is assigned through its
 * setter.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Dalrotia.OE.MiniGui
{
    public class MiniGuiBorder: ContentControl
    {
        /// <summary>
        /// The geometries default to null until the first update, the integer sizes default to
        /// OuterGlowSize, and the arrow position defaults to the calculator's -1 sentinel.
        /// </summary>
        public static readonly DependencyProperty FormGeometryProperty;
        public static readonly DependencyProperty ClipGeometryProperty;
        public static readonly DependencyProperty CornerRadiusProperty;
        public static readonly DependencyProperty ArrowWidthProperty;
        public static readonly DependencyProperty ArrowHeightProperty;
        public static readonly DependencyProperty ArrowPositionXProperty;

        public Geometry FormGeometry
        {
            get { return (Geometry)GetValue(FormGeometryProperty); }
            set
            {
                SetValue(FormGeometryProperty, value);
            }
        }

        public Geometry ClipGeometry
        {
            get { return (Geometry)GetValue(ClipGeometryProperty); }
            set
            {
                SetValue(ClipGeometryProperty, value);
            }
        }

        /// <summary>
        /// This is the arrow tip's X position relative to the control: 0 hides the arrow and -1
        /// centres it.
        /// </summary>
        public int ArrowPositionX
        {
            get { return (int)GetValue(ArrowPositionXProperty); }
            set
            {
                SetValue(ArrowPositionXProperty, value);
                UpdateGeometry();
            }
        }

        [Description("Sets the corner radius on the border.")]
        [Category("Appearance")]
        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set
            {
                SetValue(CornerRadiusProperty, value);
                UpdateGeometry();
            }
        }

        public int ArrowWidth
        {
            get { return (int)GetValue(ArrowWidthProperty); }
            set
            {
                SetValue(ArrowWidthProperty, value);
                UpdateGeometry();
            }
        }

        public int ArrowHeight
        {
            get { return (int)GetValue(ArrowHeightProperty); }
            set
            {
                SetValue(ArrowHeightProperty, value);
                UpdateGeometry();
            }
        }

        /// <summary>
        /// UpdateGeometry reuses this one calculator, so the clip pass builds on the dimensions
        /// left by the form pass.
        /// </summary>
        private ShapeCalculator shapeCalculator = new ShapeCalculator();

        private const int BorderSize = 0;
        /// <summary>
        /// This margin is kept free on each side, so it is subtracted twice from each dimension.
        /// </summary>
        private const int OuterGlowSize = 10;

        static MiniGuiBorder()
        {
            FormGeometryProperty = DependencyProperty.Register("FormGeometry", typeof(Geometry),
                typeof(MiniGuiBorder), new UIPropertyMetadata(null));
            ClipGeometryProperty = DependencyProperty.Register("ClipGeometry", typeof(Geometry),
                typeof(MiniGuiBorder), new UIPropertyMetadata(null));
            CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(int),
                typeof(MiniGuiBorder), new UIPropertyMetadata(OuterGlowSize));
            ArrowWidthProperty = DependencyProperty.Register("ArrowWidth", typeof(int),
                typeof(MiniGuiBorder), new UIPropertyMetadata(OuterGlowSize));
            ArrowHeightProperty = DependencyProperty.Register("ArrowHeight", typeof(int),
                typeof(MiniGuiBorder), new UIPropertyMetadata(OuterGlowSize));
            ArrowPositionXProperty = DependencyProperty.Register("ArrowPositionX", typeof(int),
                typeof(MiniGuiBorder), new UIPropertyMetadata(ShapeCalculator.ArrowDefaultPosition));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MiniGuiBorder),
                new FrameworkPropertyMetadata(typeof(MiniGuiBorder)));
        }

        /// <summary>
        /// The outline is derived from ActualWidth and ActualHeight, so it must be rebuilt after
        /// each resize.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateGeometry();
        }

        private void UpdateGeometry()
        {
            // ArrowHeight only reserves vertical room below the outline, and it reserves none when
            // the arrow is hidden.
            var arrowHeight = (ArrowPositionX == ShapeCalculator.HideArrow) ? 0 : ArrowHeight;

            // updating the PathBuilder dimension this way
            // because Width and Height are properties of the whole control
            // and they would cause infinite recurrent calls to this function
            shapeCalculator.Height = (int)(ActualHeight - OuterGlowSize * 2 - arrowHeight);
            // Example: a 200×120 control with ArrowHeight 10 gives Height 120 - 20 - 10 = 90 and
            // Width 180.
            shapeCalculator.Width = (int)ActualWidth - OuterGlowSize * 2;
            shapeCalculator.Arrow = ShapeCalculator.ArrowPosition.Bottom;
            // Only positive positions are shifted into shape coordinates, so 50 becomes 40; the
            // sentinels 0 and -1 pass through unchanged so the calculator still recognises them.
            shapeCalculator.ArrowPositionX = (ArrowPositionX > ShapeCalculator.HideArrow) ?
                ArrowPositionX - OuterGlowSize :
                ArrowPositionX;
            shapeCalculator.CornerRadius = CornerRadius;

            // create the geometry for the form shadow
            var formGeometry = Geometry.Parse(shapeCalculator.CalculatePathData());
            FormGeometry = formGeometry;

            // now create the geometry for the clip area of the control
            shapeCalculator.Height += BorderSize;
            // BorderSize is zero, so the clip outline keeps the form's dimensions.
            shapeCalculator.Width += BorderSize;
            var baseGeometry = Geometry.Parse(shapeCalculator.CalculatePathData());
            var translate = new TranslateTransform(
                0,
                0);
            // A union with Geometry.Empty under the zero translation yields a new geometry with
            // baseGeometry's outline, separate from the FormGeometry instance.
            var clipGeometry = Geometry.Combine(
                Geometry.Empty,
                baseGeometry,
                GeometryCombineMode.Union,
                translate);
            ClipGeometry = clipGeometry;
        }
    }
}
