/*
 * A WPF user control exposing five dependency properties, each with a CLR wrapper and a shared
 * change callback; ObjectName defaults to an empty string, Percent to 360, and Symbol, Title and
 * Text to null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.Optimizer.UI.Views
{
	public partial class ResultCircleControl : UserControl
	{
		#region DependencyProperty

		public static readonly DependencyProperty ObjectNameProperty =
			DependencyProperty.Register("ObjectName", typeof(string), typeof(ResultCircleControl),
				new PropertyMetadata("", ChangedProperty));

		public static readonly DependencyProperty PercentProperty =
			DependencyProperty.Register("Percent", typeof(double), typeof(ResultCircleControl),
				new PropertyMetadata(360d, ChangedProperty));

		public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register("Symbol", typeof(string),
			typeof(ResultCircleControl), new UIPropertyMetadata(null, ChangedProperty));

		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string),
			typeof(ResultCircleControl), new UIPropertyMetadata(null, ChangedProperty));

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string),
			typeof(ResultCircleControl), new UIPropertyMetadata(null, ChangedProperty));

		#endregion DependencyProperty

		public ResultCircleControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// WPF bindings and XAML set these properties through SetValue directly, not through these
		/// wrappers, so any logic added to a setter would be skipped; put it in ChangedProperty
		/// instead.
		/// </summary>
		public string ObjectName
		{
			get { return (string)GetValue(ObjectNameProperty); }
			set { SetValue(ObjectNameProperty, value); }
		}

		public double Percent
		{
			get { return (double)GetValue(PercentProperty); }
			set { SetValue(PercentProperty, value); }
		}

		public string Symbol
		{
			get { return (string)GetValue(SymbolProperty); }
			set { SetValue(SymbolProperty, value); }
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// Registered as the property-changed callback of all five properties; it runs after a
		/// value changes, with obj being the control and args carrying the old and new values.
		/// </summary>
		public static void ChangedProperty(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
		}
	}
}
