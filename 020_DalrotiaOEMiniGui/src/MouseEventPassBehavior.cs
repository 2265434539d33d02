/*
 * Lets mouse input pass through an overlay to the element beneath it. The overlay's MouseMove
 * handler turns off the overlay's hit testing once the pointer is over the underlying element and
 * over none of the exceptional elements. The MouseLeave of the underlying element, and of each
 * element in between, turns it back on. The handlers share only the overlay's IsHitTestVisible
 * flag as state, and Reset sets it back directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Dalrotia.OE.MiniGui
{
    public class MouseEventPassBehavior : FrameworkElement
    {
        private readonly FrameworkElement underlyingElement;
        private readonly FrameworkElement overlayElement;
        /// <summary>
        /// May be null; when set, a pointer over any of these keeps the overlay hit-testable.
        /// </summary>
        private readonly IEnumerable<FrameworkElement> exceptionalOverlayElements;

        /// <summary>
        /// Null elementsBetween or exceptionalOverlayElements are accepted and skipped. The
        /// subscribed handlers hold a reference to this instance, so it stays reachable through the
        /// elements even if the caller drops the returned object.
        /// </summary>
        private MouseEventPassBehavior(FrameworkElement overlayElement, FrameworkElement underlyingElement, IEnumerable<FrameworkElement> elementsBetween, IEnumerable<FrameworkElement> exceptionalOverlayElements)
        {
            if (overlayElement == null)
            {
                throw new ArgumentNullException("overlayElement");
            }
            if (underlyingElement == null)
            {
                throw new ArgumentNullException("underlyingElement");
            }

            this.underlyingElement = underlyingElement;
            this.overlayElement = overlayElement;
            this.underlyingElement.MouseLeave += this.UnderlyingElementOnMouseLeave;
            this.overlayElement.MouseMove += this.OverlayElementOnMouseMove;
            this.exceptionalOverlayElements = exceptionalOverlayElements;

            if (elementsBetween != null)
            {
                foreach (var element in elementsBetween)
                {
                    // Leaving any in-between element also restores the overlay, so the overlay is
                    // not left pass-through when the pointer exits through one of them.
                    element.MouseLeave += this.UnderlyingElementOnMouseLeave;
                }
            }
        }

        public static MouseEventPassBehavior Attach(FrameworkElement overlayElement, FrameworkElement underlyingElement, IEnumerable<FrameworkElement> elementsBetween, IEnumerable<FrameworkElement> exceptionalOverlayElements)
        {
            return new MouseEventPassBehavior(overlayElement, underlyingElement, elementsBetween, exceptionalOverlayElements);
        }

        public void Reset()
        {
            // force state of overlay to reset
            this.overlayElement.IsHitTestVisible = true;
        }

        /// <summary>
        /// The point is taken relative to element and given to WPF hit testing, so the result is
        /// true only over a hit-testable part of element, not merely within its bounds.
        /// </summary>
        private static bool IsInside(MouseEventArgs eventArgs, UIElement element)
        {
            var mousePosition = eventArgs.GetPosition(element);
            return element.InputHitTest(mousePosition) != null;
        }

        private void UnderlyingElementOnMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            this.overlayElement.IsHitTestVisible = true;
        }

        private void OverlayElementOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            // Avoid recursive calls. If hit test is already false (overlay is disabled), we don't need to do anything.
            // If the mouse is not within the bounds of the underlying element (could happen, if overlay is within different parent control), 
            // we don't need to do anything either (at least for a transparent overlay covering the whole area).
            if (!this.overlayElement.IsHitTestVisible || !IsInside(mouseEventArgs, this.underlyingElement))
            {
                return;
            }

            if (this.exceptionalOverlayElements != null)
            {
                foreach (var exceptionalOverlayElement in this.exceptionalOverlayElements)
                {
                    var isMouseAboveExceptionalElement = IsInside(mouseEventArgs, exceptionalOverlayElement);
                    if (isMouseAboveExceptionalElement)
                    {
                        return;
                    }
                }
            }                

            this.overlayElement.IsHitTestVisible = false;
        }
    }
}
