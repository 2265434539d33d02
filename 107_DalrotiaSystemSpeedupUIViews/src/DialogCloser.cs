/*
 * Attached bool? properties let a binding close a Window or set its DialogResult. Each change
 * callback acts only when the target is a Window. The setters write through SetValue, so a changed
 * value raises the callback.
 */
using System.Windows;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public static class DialogCloser
    {
        public static readonly DependencyProperty DoCloseProperty =
            DependencyProperty.RegisterAttached(
                "DoClose",
                typeof (bool?),
                typeof (DialogCloser),
                new PropertyMetadata(DoCloseChanged));

        private static void DoCloseChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;

            if (window != null)
            {
                //should the dialog be closed?
                bool? doIt = e.NewValue as bool?;

                // Only true closes the window; false or null leave it open. Because the callback
                // runs only when the value changes, setting true twice does not close twice.
                if (doIt == true)
                {
                    window.Close();
                }
            }
        }

        public static void SetDoClose(Window target, bool? value)
        {
            target.SetValue(DoCloseProperty, value);
        }

        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof (bool?),
                typeof (DialogCloser),
                new PropertyMetadata(DialogResultChanged));

        private static void DialogResultChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;

            if (window != null)
            {
                //did the dialog succeed?
                window.DialogResult = e.NewValue as bool?;
            }
        }

        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
