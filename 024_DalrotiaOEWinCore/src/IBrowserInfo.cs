/*
 * Declares browser queries keyed by the Browser enum: name, version, executable path, install and
 * running state, and BrowserData lists, selected either by user SID or by a predicate over
 * Browser.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
	public interface IBrowserInfo
	{
        string GetNameOf(Browser browser);
        string GetVersionOf(Browser browser);
		bool IsInstanceRunningOf(Browser browser);
		bool BrowserIsInstalled(Browser browser);
		string GetExecutablePathOf(Browser browser);
		List<BrowserData> GetInstalledBrowsersData(string userSid);
		List<BrowserData> GetBrowsersData(Func<Browser, bool> condition);
    }
}
