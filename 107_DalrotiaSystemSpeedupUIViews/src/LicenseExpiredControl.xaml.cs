/*
 * Switches the control between two looks from the Cleaned dependency property: its change callback
 * sets the icon glyph in txtIcon and the background of gridTop for true or for false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dalrotia.SystemSpeedup.UI.Views
{
	/// <summary>
	/// Interaction logic for LicenseExpiredControl.xaml
	/// </summary>
	public partial class LicenseExpiredControl
	{
		public bool Cleaned
		{
			get { return (bool)GetValue(CleanedProperty); }
			set { SetValue(CleanedProperty, value); }
		}

		/// <summary>
		/// The callback runs only on changes, so the default true does not apply the true look by
		/// itself. The control keeps its initial appearance until Cleaned first changes.
		/// </summary>
		public static readonly DependencyProperty CleanedProperty =
			DependencyProperty.Register("Cleaned", typeof(bool),
			typeof(LicenseExpiredControl), new PropertyMetadata(true, changedCleaned));

		private static void changedCleaned(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var ctrl = obj as LicenseExpiredControl;
			if (args.NewValue != null && ctrl != null)
			{
				if ((bool)args.NewValue)
				{
					ctrl.txtIcon.Text = "\xe021";
					ctrl.gridTop.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF49A804");
				}
				else
				{
					ctrl.txtIcon.Text = "\xe025";
					ctrl.gridTop.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFE8809");
				}
			}
		}

		public LicenseExpiredControl()
		{
			InitializeComponent();
		}
	}
}
