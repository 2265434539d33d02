/*
 * Shows one of two states on a license notice: the Cleaned dependency property picks the icon
 * glyph in txtIcon and the background brush of gridTop.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dalrotia.Optimizer.UI.Views
{
    /// <summary>
    /// Interaction logic for LicenseExpiredControl.xaml
    /// </summary>
    public partial class LicenseExpiredControl : UserControl
    {
        public LicenseExpiredControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty CleanedProperty =
            DependencyProperty.Register("Cleaned", typeof(bool), typeof(LicenseExpiredControl),
            new PropertyMetadata(true, changedCleaned));

        public bool Cleaned
        {
            get { return (bool)GetValue(CleanedProperty); }
            set { SetValue(CleanedProperty, value); }
        }

        /// <summary>
        /// Runs only when Cleaned changes from its previous value, so with the default true nothing
        /// is applied here until the value is set. True and false each choose a fixed glyph and a
        /// brush parsed from a hex string.
        /// </summary>
        static void changedCleaned(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = obj as LicenseExpiredControl;
            if (null != args.NewValue && null != ctrl)
            {
                if ((bool)args.NewValue)
                {
                    ctrl.txtIcon.Text = "\ue021";
                    ctrl.gridTop.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF49A804"));
                }
                else
                {
                    ctrl.txtIcon.Text = "\ue025";
                    ctrl.gridTop.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFFE8809"));
                }
            }
        }
    }
}
