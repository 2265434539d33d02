using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Unity;
using System;
using System.Windows.Controls;


namespace Dalrotia.SystemSpeedup.UI.Views.Pages
{
	/// <summary>
	/// Shared base for the upgrade-now variants, so every variant resolves the same named view
	/// model.
	/// </summary>
	public class UpgradeNowMainBase : UserControl, IHasDataContext
	{
		// The container will fail to resolve ViewModels for unknown types, so the
		// this type is local to the Views assembly and not known otherwise.
		[Dependency]
		public IUnityContainer Container
		{
			set
			{
				const string upgradeNowMainViewModel = "UpgradeNowMainViewModel";

				// A missing registration is a configuration error and fails loudly here.
				if (!value.IsRegistered<object>(upgradeNowMainViewModel))
				{
					throw new ContainerUnregisteredException<object>(upgradeNowMainViewModel);
				}

				// A registered view model that fails to resolve is swallowed, and the DataContext
				// stays as it was.
				try
				{
					DataContext = value.Resolve<object>(upgradeNowMainViewModel);
				}
				catch (Exception) { }
			}
		}
	}
}
