/*
 * Positions and animates the popup window. It computes a start point that centers a window on the
 * primary screen, makes a window topmost, and fades opacity in or out over 500 ms. A fade blocks
 * the calling thread in a sleep loop, while Application.DoEvents keeps the message queue served so
 * the window still repaints.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Dalrotia.OE.WinCore.GUINativeMethods;

namespace Dalrotia.OE.Systray.MessagePopup
{
    internal class AnimationInfo
    {
        public enum FadeDirection
        {
            FadeIn,
            FadeOut
        }

        /// <summary>
        /// Fade duration in milliseconds.
        /// </summary>
        private const long DefaultFadeTime = 500;

        internal bool DocumentLoaded { get; set; }
        internal bool ControlLoaded { get; set; }

        /// <summary>
        /// Centers on the primary screen's full bounds. Example: a 1920x1080 screen and a 400x300
        /// window give (760, 390); integer division truncates odd halves.
        /// </summary>
        internal static Point GetStartPositionForFadeIn(Size windowSize)
        {
            int x = Screen.PrimaryScreen.Bounds.Width / 2 - windowSize.Width / 2;
            int y = Screen.PrimaryScreen.Bounds.Height / 2 - windowSize.Height / 2;

            Point startPosition = new Point(x, y);

            return startPosition;
        }

        internal static void SetWindowAlwaysOnTop(IntPtr handle)
        {
            Window.SetWindowOnTop(handle);
        }

        /// <summary>
        /// Polls every 20 ms. Opacity is elapsed time divided by timeToFade, inverted for a fade
        /// out, and clamped to 0..1. Example: a fade out at 100 ms of 500 sets 1 - 0.2 = 0.8. The
        /// do-while body runs at least once.
        /// </summary>
        private static void Fade(Action<Double> setOpacity, long timeToFade, FadeDirection fadeDirection)
        {
            double value;
            double elapsedTicksInMilliseconds;
            DateTime start = DateTime.Now;
            do
            {
                Thread.Sleep(20);
                elapsedTicksInMilliseconds = (DateTime.Now - start).TotalMilliseconds;
                value = (1.0 * elapsedTicksInMilliseconds) / timeToFade;
                if (FadeDirection.FadeOut == fadeDirection)
                {
                    value = 1.0 - value;
                }
                setOpacity(Math.Max(0, Math.Min(value, 1)));
                Application.DoEvents();
            } while (elapsedTicksInMilliseconds < timeToFade);

            // The last sample can fall short of the end value, so the exact final opacity is set
            // here.
            value = FadeDirection.FadeIn == fadeDirection ? 1.0 : 0;
            setOpacity(value);
        }
        internal static void FadeIn(Form mainForm)
        {
            AnimationInfo.Fade(opacity => mainForm.Opacity = opacity, DefaultFadeTime, AnimationInfo.FadeDirection.FadeIn);
        }

        internal static void FadeIn(Action<Double> fadeAction)
        {
            AnimationInfo.Fade(fadeAction, DefaultFadeTime, AnimationInfo.FadeDirection.FadeIn);
        }

        internal static void FadeOut(Form mainForm)
        {
            AnimationInfo.Fade(opacity => mainForm.Opacity = opacity, DefaultFadeTime, AnimationInfo.FadeDirection.FadeOut);
        }

        internal static void FadeOut(Action<Double> fadeAction)
        {
            AnimationInfo.Fade(fadeAction, DefaultFadeTime, AnimationInfo.FadeDirection.FadeOut);
        }
    }
}
