/*
 * Hosts arbitrary content in a custom window and exposes it through shared window interfaces, so
 * callers can show, position, own and fill it without the concrete type. Each interface member is
 * implemented explicitly and forwards either to the WPF Window base or to the m_contentRegion
 * element declared in its XAML.
 */
using System;
using System.Windows;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Styles.Windows;

namespace Dalrotia.Optimizer.UI.Views
{
	public partial class ModalDisplayWindow : CustomWindow, IShow, IHasDataContext, IHasOwner, IHasContent
	{
		#region Constructors

		public ModalDisplayWindow() : base()
		{
			this.InitializeComponent();
		}

		#endregion

		#region Public methods

		public void SetOwner(object owner)
		{
			// Only a Window can be the owner; anything else, null included, throws. A valid owner
			// also makes the window open centred on it.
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
