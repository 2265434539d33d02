/*
 * Lets XAML set a visual state name as an attached property and moves the profile view to that
 * state whenever the value changes to something non-null.
 */
namespace Dalrotia.OE.MiniGui
{
    using System.Windows;
    using System.Windows.Controls;

    public class VisualStateHelper
    {
        public static readonly DependencyProperty VisualStateProperty =
            DependencyProperty.RegisterAttached(
                "VisualState",
                typeof(string),
                typeof(VisualStateHelper),
                new UIPropertyMetadata(null, VisualStateChanged));

        public static void SetVisualState(UIElement element, string value)
        {
            element.SetValue(VisualStateProperty, value);
        }

        public static string GetVisualState(UIElement element)
        {
            return (string)element.GetValue(VisualStateProperty);
        }

        internal static void VisualStateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null)
            {
                // The state is applied to ProfileView.Instance rather than to obj, whichever
                // element carries the property. Setting null leaves the current state as it is.
                VisualStateManager.GoToState(ProfileView.Instance, (string)args.NewValue, true);
            }
        }
    }
}
