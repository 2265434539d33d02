/*
 * Hosts arbitrary content in a custom window that callers show, position, own and fill through
 * shared interfaces. The interface members are explicit and forward to the WPF Window base or to
 * the m_contentRegion element from its XAML. An OK click handler ends the dialog with a true
 * result, which the caller receives as the value IShow.ShowDialog returns.
 */
using System;
using System.Windows;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Styles.Buttons;
using Dalrotia.Optimizer.UI.Styles.Windows;

namespace Dalrotia.Optimizer.UI.Views
{
	public partial class ModalWindow : CustomWindow, IShow, IHasOwner, IHasDataContext, IHasContent
	{
		#region Constructors

		public ModalWindow() : base()
		{
			this.InitializeComponent();
		}

		#endregion

		#region Public methods

		public void SetOwner(object owner)
		{
			// A non-window owner, null included, throws ArgumentException. A window owner also
			// centres this window on it at startup.
			if (owner is Window)
			{
				this.Owner = (Window) owner;
				this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
			else
				throw new ArgumentException("The parameter for SetOwner(...) must be a window", "Owner");
		}

		#endregion
		#region IHasContent Members

		object IHasContent.Content
		{
			get { return this.m_contentRegion.Content; }
			set { this.m_contentRegion.Content = value; }
		}

		#endregion

		#region GUI Events

		private void onClickOk(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window opened with ShowDialog. WPF throws if the
			// window was opened with Show.
			this.DialogResult = true;
		}

		#endregion

		#region IShow Members
		void IShow.Show()
		{
			base.Show();
		}

		void IShow.Hide()
		{
			base.Hide();
		}

		Nullable<bool> IShow.ShowDialog()
		{
			return base.ShowDialog();
		}

		void IShow.Close()
		{
			base.Close();
		}
		#endregion

		#region IShow Members


		double IShow.Top
		{
			get
			{
				return base.Top;
			}
			set
			{
				base.Top = value;
			}
		}

		double IShow.Left
		{
			get
			{
				return base.Left;
			}
			set
			{
				base.Left = value;
			}
		}

		#endregion

		#region IHasDataContext Members
		object IHasDataContext.DataContext
		{
			get
			{
				return base.DataContext;
			}
			set
			{
				base.DataContext = value;
			}
		}
		#endregion
	}
}
