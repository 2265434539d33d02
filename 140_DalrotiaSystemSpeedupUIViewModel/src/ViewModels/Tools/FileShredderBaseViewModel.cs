/*
 * Gives the file shredder pages two navigation helpers built on the shared main file shredder view
 * model, which is resolved from the container by name. ShowPage switches that model's active page,
 * and Exit clears the page and then swaps the main window content back to the shredding board with
 * a fade-out from the left.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Infrastructure;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using PanelAnimationInfo = Dalrotia.SystemSpeedup.UI.ViewModels.PanelAnimationInfo;
using Dalrotia.SystemSpeedup.UI.Common.Events;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class FileShredderBaseViewModel : ViewModel2
	{
		protected void ShowPage(string viewName)
		{
			var mainViewModel = (FileShredderMainViewModel)Container.Resolve<object>("FileShredderMainViewModel");
			if(mainViewModel != null)
				mainViewModel.SetActivePage(viewName);
		}

		protected void Exit()
		{
			var mainViewModel = (FileShredderMainViewModel)Container.Resolve<object>("FileShredderMainViewModel");
			// The active page is cleared first, so the shredder is left with no page when it is
			// next opened.
			if (mainViewModel != null)
				mainViewModel.ActivePage = null;

			((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("ShreddingBoard",
				PanelAnimationInfo.Animation.FadeOut, PanelAnimationInfo.Direction.FromLeft, 0.5, 0d, 0.5, true, false, true);
		}
    }
}
