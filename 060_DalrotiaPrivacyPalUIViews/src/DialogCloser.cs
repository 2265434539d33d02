/*
 * Attached properties that let a bound value close a Window or set its DialogResult. Both change
 * callbacks ignore targets that are not Windows.
 */
using System.Windows;

namespace Dalrotia.PrivacyPal.UI.Views
{
    /// <summary>
    /// Helper Class for closing dialogs.
    /// </summary>
    public static class DialogCloser
    {
        public static readonly DependencyProperty DoCloseProperty = DependencyProperty.RegisterAttached(
            "DoClose", 
            typeof(bool?), 
            typeof(DialogCloser), 
            new PropertyMetadata(DoCloseChanged));

        /// <summary>
        /// Closes the window only when the new value is true; false or null does nothing. The
        /// callback runs only on a change, so the value must move away from true before a second
        /// true has any effect.
        /// </summary>
        private static void DoCloseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            if (window != null)
            {
                var dialogClose = e.NewValue as bool?;
                if (dialogClose == true)
                    window.Close();
            }
        }

        public static void SetDoClose(Window target, bool? value)
        {
            target.SetValue(DoCloseProperty, value);
        }

        public static readonly DependencyProperty DialogResultProperty = DependencyProperty.RegisterAttached("DialogResult", 
               typeof(bool?),
               typeof(DialogCloser),
               new PropertyMetadata(DialogResultChanged));

        /// <summary>
        /// Assigns the value straight to Window.DialogResult. WPF throws there if the window was
        /// not opened with ShowDialog, and a non-null value closes the dialog.
        /// </summary>
        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            if (window != null)
            {
                window.DialogResult = e.NewValue as bool?;
            }
        }

        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
    
}
