/*
 * Holds the description of one browser extension for one user, with settable properties and no
 * behavior.
 */
using System;
using Dalrotia.Acp.Resources.ConnectServices;


namespace Dalrotia.OE.BrowserExtension
{
	public class ExtensionInfo
	{
		public string ServiceIdentifier { get; set; }
		public string Type { get; set; }
		public string ExtensionId { get; set; }
		public bool ExtensionEnabled { get; set; }
		public string UserSid { get; set; }
		public string BrowserName { get; set; }
		public string BrowserVersion { get; set; }
		public Browser Browser { get; set; }

		public ExtensionInfo()
		{
		}
	}
}
