/*
 * Lets XAML bindings close a window or set its dialog result through two attached bool?
 * properties, so a view model can end a dialog without holding the window. Each property's change
 * callback acts only on a Window target. It ignores any other element.
 */
using System.Windows;

namespace Dalrotia.Optimizer.UI.Views
{
	public static class DialogCloser
	{
		public static readonly DependencyProperty DoCloseProperty =
			DependencyProperty.RegisterAttached("DoClose", typeof (bool?), typeof (DialogCloser),
				new PropertyMetadata(DoCloseChanged));

		private static void DoCloseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Window window = d as Window;

			if (window != null)
			{
				bool? doClose = e.NewValue as bool?;

				// Null and false leave the window open. WPF raises this callback only when the
				// value changes, so a value that is already true must be reset before setting true
				// fires again.
				if (doClose != null && doClose.GetValueOrDefault())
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
			DependencyProperty.RegisterAttached("DialogResult", typeof (bool?), typeof (DialogCloser),
				new PropertyMetadata(DialogResultChanged));

		private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Window window = d as Window;

			if (window != null)
			{
				// Assigning DialogResult closes a window opened with ShowDialog. WPF throws if the
				// window was not shown modally.
				window.DialogResult = e.NewValue as bool?;
			}
		}

		public static void SetDialogResult(Window target, bool? value)
		{
			target.SetValue(DialogResultProperty, value);
		}
	}
}
