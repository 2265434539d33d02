/*
 * Tests whether an element lies anywhere below a parent in the visual tree, walking depth-first
 * and comparing each child by reference; the parent itself does not count.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dalrotia.SystemSpeedup.Infrastructure.Themes
{
    internal static class FrameworkElementExtensions
    {
        public static bool IsChildElement(this object parent, object element)
        {
            if (parent is FrameworkElement l)
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(l);
                for (int i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(l,i);
                    if (child == element)
                        return true;
                    // Only FrameworkElement nodes are descended, so a match below any other kind
                    // of visual is not found.
                    if (IsChildElement(child, element))
                        return true;
                }

                
            }
            return false;
        }
    }

}
