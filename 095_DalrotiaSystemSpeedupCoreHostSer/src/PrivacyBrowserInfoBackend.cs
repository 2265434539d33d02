/*
 * Lists supported browsers through a COM-created PrivacyBrowserInfo object, and decides from a
 * setting and the cleaner item cache whether a browser counts as selected.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	public class PrivacyBrowserInfoBackend : IPrivacyBrowserInfoBackend
	{
		readonly PrivacyBrowserInfo _privacyBrowserInfo = (PrivacyBrowserInfo)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("2157DB55-09C8-41E8-BD2D-2E812307A0C9")));

		[Dependency] public ISettingsServiceHost SettingsService { get; set; }

		[Dependency] public IDatabaseService DatabaseService { get; set; }

		public int GetSupported(IPrivacyBrowserInfoGetCallback callback)
		{
			return _privacyBrowserInfo.GetSupported(callback);
		}

		public bool IsSelected(string browserName)
		{
			// The general privacy switch defaults to 1, so a missing setting counts as on; when it
			// is off, every browser returns false.
			bool privacyGeneralSelected = Utilities.ServiceHelper.ReadSetting(SettingsService, "Scanner", "PrivacySelected", 1) == 1;
			if (privacyGeneralSelected)
			{
				// Counts cached Privacy rows for this browser with Checked "1", passing "?>0" for
				// CheckedItems.
				var result = DatabaseService.SelectCount("CleanerItemsCache", new DatabaseBackendExecuteResultItem{ {"Cleaner","Privacy"}, {"RuleCategory" ,  browserName }, { "Checked", "1" }, {"CheckedItems", "?>0" }});
				return result > 0;
			}
			return false;
		}
	}
}
