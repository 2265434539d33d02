/*
 * Builds paths to files in Chrome's default profile for the user of the active session, and is
 * exported through MEF as IChromeInfo. Every path starts from GetDefaultUserDataPath, which caches
 * the profile folder per user SID and rebuilds it when the active session's SID changes. The
 * preferences helpers switch between the plain and the secure preferences file. The secure file's
 * name has two spellings, and the one in use is chosen by checking the disk.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;
namespace Dalrotia.OE.BrowserExtension
{
	[Export(typeof(IChromeInfo))]
	public class ChromeInfo : IChromeInfo
	{
		private const string DefaultProfileRelativePath = @"Google\Chrome\User Data\Default\";
		private const string ExtensionsRelativePath = @"Google\Chrome\User Data\Default\Extensions\{0}";
		private const string PreferencesFileName = "Preferences";
        private const string CookiesFileName = "Cookies";
		private readonly ISystemIOWrapper systemIoWrapper;
		private readonly ISessionManager sessionManager;
		private string browserName;
		private string defaultUserDataPath;
		private string userSid;

		/// <summary>
		/// Checks the disk on every read: it returns "Secure Preferences" if that file exists in
		/// the profile folder, otherwise "SecurePreferences".
		/// </summary>
		private string SecurePreferencesFileName
		{
			get
			{
				var securePreferencesPath = Path.Combine(GetDefaultUserDataPath(), "Secure Preferences");
				return File.Exists(securePreferencesPath) ? "Secure Preferences" : "SecurePreferences";
			}
		}

		[ImportingConstructor]
		public ChromeInfo(ISystemIOWrapper systemIoWrapper, ISessionManager sessionManager)
		{
			this.systemIoWrapper = systemIoWrapper;
			this.sessionManager = sessionManager;
		}

		public string GetGoogleChromeExtensionPath(string extensionId)
		{
			var relativePath = string.Format(ExtensionsRelativePath, extensionId);
			// Resolves local application data for the active session's user, not the user of the
			// running process.
			var specialFolder = systemIoWrapper.GetSpecialFolderPath(Environment.SpecialFolder.LocalApplicationData, sessionManager.GetActiveSession().UserSid, true);
			var fullPath = Path.Combine(specialFolder, relativePath);
			// Returns an empty string, not a path, when the extension's folder does not exist.
			return systemIoWrapper.DirectoryExists(fullPath) ? fullPath : string.Empty;
		}

		public string GetGoogleChromePrefrencesWildCardPath()
		{
			string googleChromePreferencesPath = Path.Combine(GetDefaultUserDataPath(), "*Preferences");
			return googleChromePreferencesPath;
		}

		/// <summary>
		/// Maps one preferences file to the other by comparing the file name only,
		/// case-sensitively; a name matching neither gives an empty string.
		/// </summary>
		public string GetAlternativeChromePreferencesPath(string filePath)
		{
			var fileName = Path.GetFileName(filePath);
			if (fileName == PreferencesFileName)
			{
				return GetGoogleChromeSecurePreferencesPath();
			}
            
			return fileName == SecurePreferencesFileName ? GetGoogleChromePreferencesPath() : string.Empty;
		}

		/// <summary>
		/// Suppose the first call runs in session A: the path is built and cached with A's SID,
		/// later calls in A reuse it, and the first call after a switch to session B rebuilds it
		/// for B.
		/// </summary>
		public string GetDefaultUserDataPath()
		{
			var activeSession = sessionManager.GetActiveSession();
			string activeUserSid = activeSession.UserSid;
			if (userSid != activeUserSid)
			{
				var specialFolder = systemIoWrapper.GetSpecialFolderPath(Environment.SpecialFolder.LocalApplicationData, activeUserSid, true);
				defaultUserDataPath = Path.Combine(specialFolder, DefaultProfileRelativePath);
				userSid = activeUserSid;
			}

			return defaultUserDataPath;
		}

		public string GetBrowserName()
		{
			// Looks the name up once and keeps it; an empty lookup result is looked up again on
			// the next call.
			if (string.IsNullOrEmpty(browserName))
			{
				browserName = BrowserInfo.Instance.GetNameOf(Browser.GoogleChrome);
			}
			return browserName;
		}

	    public string GetCookiePath()
	    {
	        return Path.Combine(GetDefaultUserDataPath(), CookiesFileName);
	    }

	    // IChromeInfo's callers need it: the SQLite file in which Chrome keeps an
	    // extension's local storage.
	    public string GetPathToDataBaseFile(string extensionId)
	    {
	        // For extension id abc this gives <profile>\Local
	        // Storage\chrome-extension_abc_0.localstorage.
	        return Path.Combine(GetDefaultUserDataPath(), "Local Storage", "chrome-extension_" + extensionId + "_0.localstorage");
	    }

	    private string GetGoogleChromePreferencesPath()
		{
			string googleChromePreferencesPath = Path.Combine(GetDefaultUserDataPath(), PreferencesFileName);
			return googleChromePreferencesPath;
		}

		private string GetGoogleChromeSecurePreferencesPath()
		{
			string googleChromePreferencesPath = Path.Combine(GetDefaultUserDataPath(), SecurePreferencesFileName);
			return googleChromePreferencesPath;
		}
	}
}
