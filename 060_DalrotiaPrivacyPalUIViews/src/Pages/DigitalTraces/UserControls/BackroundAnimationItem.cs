/*
 * Drives one floating background icon: each Move call advances a phase toward 1, and the bindable
 * Top, Left, Angle, Scale, BlurSize and Opacity values are all computed from that phase, the
 * rotation and the move angle. When a cycle ends, or on the first call while the phase is still
 * negative, a new rotation, direction, speed and start point are drawn at random. The static
 * AreaRadiusX/Y, AllItems, random source and last direction are shared by every instance. So the
 * area radii must be set before Move runs, and AllItems must be set as well whenever AreaRadiusX
 * exceeds outerGrid.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;

namespace Dalrotia.PrivacyPal.UI.Views.Pages.DigitalTraces.UserControls
{
    public class BackroundAnimationItem : INotifyPropertyChanged
    {
        private static Random _random = new Random();
        /// <summary>
        /// Shared across instances, so each new move angle turns away from whichever item picked a
        /// direction last.
        /// </summary>
        private static double _lastDirection = _random.NextDouble() * 360;

        public static double AreaRadiusX = 0;
        public static double AreaRadiusY = 0;
        public static System.Collections.Generic.IEnumerable<BackroundAnimationItem> AllItems;

        public const double outerGrid = 100;
        public const double halfGrid = outerGrid / 2;

        double _phase = -1;
        double _rotation = 1;
        double _moveAngle = 1;
        double _rotateDelta = 1;
        double _moveDelta = 1;

        double _posX;
        double _posY;

        private double Distance(double x1, double y1, double x2, double y2)
        {
            double a = x1 - x2;
            double b = y1 - y2;

            return Math.Sqrt(a * a + b * b);
        }

        public void Move()
        {
            // The phase starts at -1, so the first call always takes this branch.
            if (_phase + _moveDelta > 1 || _phase < 0)
            {
                if (_phase < 0)
                {
                    // The first cycle starts at a random phase in [0,1), so items start at
                    // different points of their cycles.
                    _phase = _random.NextDouble();
                }
                else
                {
                    _phase = 0;
                }

                _rotation = _random.NextDouble() * 360;

                // Turns from the last direction by π/5.5 to π/5.5+π/2 radians, roughly 0.57 to
                // 2.14.
                _moveAngle = _lastDirection + Math.PI / 5.5 + _random.NextDouble() * Math.PI / 2;

                _lastDirection = _moveAngle;

                // A step of 0.004 to 0.008 per call means a cycle lasts about 125 to 250 Move
                // calls.
                _moveDelta = _random.NextDouble() * 0.004 + 0.004;

                // A value in [-0.75,0.75) is pushed 2 away from zero, so the spin is 2 to 2.75
                // degrees per call either way; for example, -0.3 becomes -2.3.
                _rotateDelta = (_random.NextDouble() * 2 - 1) * 0.75;
                _rotateDelta += _rotateDelta >= 0 ? 2 : -2;

                // The required spacing shrinks with each attempt so placement always ends.
                int attempts = 0;
                // These positions feed only the spacing test below, since Top and Left come from
                // the phase and angle. The gap needed is outerGrid minus attempts, so once 100
                // tries have failed, any spot passes.
                do
                {
                    // The range runs from -halfGrid up to twice the radius; for example, a radius
                    // of 200 gives -50 to 400.
                    _posX = _random.NextDouble() * (AreaRadiusX * 2 + halfGrid) - halfGrid;
                    _posY = _random.NextDouble() * (AreaRadiusY * 2 + halfGrid) - halfGrid;
                    attempts++;
                } while (AreaRadiusX > outerGrid && AllItems.Count() > 1 && AllItems.Where(i => i != this).Any(i => Distance(_posX, _posY, i._posX, i._posY) < outerGrid - attempts));
            }

            _phase += _moveDelta;
            _rotation += _rotateDelta;

            // Every announced value depends on the phase or rotation, so all of them are raised
            // after each step.
            update("Angle");
            update("Size");
            update("Scale");
            update("BlurSize");

            update("Top");
            update("Left");

            update("Opacity");
        }

        public string Icon { get; set; }

        /// <summary>
        /// Maps OffsetY from -1..1 onto the area: an offset of 0 gives AreaRadiusY-50, 1 gives
        /// 2*AreaRadiusY, and -1 gives -100.
        /// </summary>
        public double Top { get { return OffsetY * (AreaRadiusY + halfGrid) + AreaRadiusY - halfGrid; } }
        public double Left { get { return OffsetX * (AreaRadiusX + halfGrid) + AreaRadiusX - halfGrid; } }

        public double Angle { get { return _rotation % 360; } }
        public double Scale { get { return Math.Max(0, _phase); } }

        public double BlurSize { get { return Scale * 10; } }

        private double OffsetX { get { return Math.Max(0, _phase) * Math.Cos(_moveAngle); } }
        private double OffsetY { get { return Math.Max(0, _phase) * Math.Sin(_moveAngle); } }

        private double rad() { return Math.Max(Math.Abs(OffsetX), Math.Abs(OffsetY)); }

        public double Opacity
        {
            get
            {
                // rad is the larger offset component, 0..1; with f=3*rad-1, opacity peaks at 0.08
                // when rad is 1/3 and is 0 at rad 0 and 2/3.
                double f = rad() * 3 - 1;
                double a = f * f;
                return (1 - a) * .08;
            }
        }

        protected void update(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
