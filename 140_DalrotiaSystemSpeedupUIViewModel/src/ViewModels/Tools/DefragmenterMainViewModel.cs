/*
 * Hosts the defragmenter pages and decides which one to show. On initialization it defaults to the
 * drive-selection page only when no page is active, then jumps to the analyze or optimize page if
 * the service reports that job running. It picks the slide direction by the new view's type name,
 * and every page switch made through its own SetActivePage also blocks the main window's menu.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Infrastructure;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Events;
using Dalrotia.SystemSpeedup.UI.Common.Library.Controls.ModalDialog;
using Dalrotia.SystemSpeedup.Infrastructure.Common.Library;
using System.Windows.Threading;
using PanelAnimationInfo = Dalrotia.SystemSpeedup.UI.ViewModels.PanelAnimationInfo;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
	public class DefragmenterMainViewModel : ProxyViewModel
	{
		[Dependency]
		public IDefragmenterServiceClient DefragmenterService { get; set; }

		public DefragmenterMainViewModel()
		{
			Name = "Defragmenter";
			ForwardViewEvents = false;
		}

		protected override void InitializeView()
		{
			if (ActivePage == null)
			{
				Log.Verbose(LogModule.GUI, string.Format("<{0}> Setting and switching to default first page", Name));
				SetActivePage("DefragmenterSelectDrives");
			}

			// A running job takes priority over the page chosen above; these branches return
			// before the ActivePage notification at the end.
			if (DefragmenterBaseViewModel.IsAnalyzeRunning(DefragmenterService))
			{
				Log.Verbose(LogModule.GUI, string.Format("<{0}> Analyze running, switching to right page", Name));
				SetActivePage("DefragmenterAnalyze");
				return;
			} else if (DefragmenterBaseViewModel.IsOptimizeRunning(DefragmenterService))
			{
				Log.Verbose(LogModule.GUI, string.Format("<{0}> Optimize running, switching to right page", Name));
				SetActivePage("DefragmenterOptimize");
				return;
			}

			this.Update("ActivePage");
		}

		protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation)
		{
			// Only the drive-selection view slides in from the left, so going back looks like
			// returning; every other view comes from the right. Both fade out.
			if (newView.GetType().Name == "DefragmenterSelectDrives")
			{
				direction = PanelAnimationInfo.Direction.FromLeft;
				animation = PanelAnimationInfo.Animation.FadeOut;
			}
			else
			{
				direction = PanelAnimationInfo.Direction.FromRight;
				animation = PanelAnimationInfo.Animation.FadeOut;
			}
		}

		/// <summary>
		/// This hides rather than overrides the base method, so the menu is blocked only when the
		/// call is made through this type; a call through a base-class reference skips it. The main
		/// window model is resolved from the container by its type name.
		/// </summary>
		public new void SetActivePage(string viewKey)
		{
			base.SetActivePage(viewKey);
			((MainWindowViewModel)this.Container.Resolve<object>(typeof(MainWindowViewModel).Name)).BlockMainMenu = true;
		}

    }

}
