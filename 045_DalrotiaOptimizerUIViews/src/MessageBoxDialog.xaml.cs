/*
 * A view whose only logic is that Unity, through property injection after construction, passes the
 * container to SetDataContext.
 */
using System.Windows.Controls;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views
{
	public partial class MessageBoxDialog : UserControl, IHasDataContext
	{
		public MessageBoxDialog()
		{
			InitializeComponent();
		}

		[Dependency]
		public IUnityContainer Container
		{
			set { 
				this.SetDataContext(value);
			}
		}
	}
}
