/*
 * Writes one named cookie for HostName into Firefox's moz_cookies SQLite table. It uses a
 * parameterized INSERT OR REPLACE and sends it, with the path from the Firefox info service, to
 * the shared SQLite writer. The base class calls WriteCookie once for each cookie.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.ComponentModel.Composition;
    using System.Data.SQLite;

    using Dalrotia.OE.BrowserExtension;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.RemoteResources;

    [Export(typeof(ICookieAccessor))]
    public class FirefoxCookieAccessor : CookieAccessorBase
    {
        /// <summary>
        /// OR REPLACE makes a rewrite overwrite any row that clashes on a unique constraint instead
        /// of failing. The fixed literals give path "/", empty expiry and lastAccessed values,
        /// isSecure 1, isHttpOnly 0 and sameSite 0.
        /// </summary>
        private const string CommandText = "INSERT OR REPLACE INTO `moz_cookies`(" + "`baseDomain`,`originAttributes`,`name`,`value`,`host`,`path`,`expiry`,`lastAccessed`,`creationTime`,`isSecure`,`isHttpOnly`,`inBrowserElement`,`sameSite`" + ") VALUES (@baseDomain,'',@name,@value,@host,'/','','',@creationTime,1,0,0,0);";

        private readonly IFirefoxInfo firefoxInfo;
        private readonly ISqLiteDataAccess sqLiteDataAccess;

        [ImportingConstructor]
        public FirefoxCookieAccessor(IFirefoxInfo firefoxInfo, ISqLiteDataAccess sqLiteDataAccess, IBrowserInfo browserInfo, IBackendDeviceIdProvider backendDeviceIdProvider, IRemoteResource<ProfileInfoData> usersRemoteResource)
            : base(browserInfo, Browser.Firefox, backendDeviceIdProvider, usersRemoteResource)
        {
            this.firefoxInfo = firefoxInfo;
            this.sqLiteDataAccess = sqLiteDataAccess;
        }

        protected override void WriteCookie(string name, string value)
        {
            string cookiesDatabasePath = this.firefoxInfo.GetCookiePath();

            var command = new SQLiteCommand(CommandText, null);
            // Drops the first character of HostName, so ".dalrotia.com" becomes "dalrotia.com". This
            // assumes the leading dot is present.
            command.Parameters.AddWithValue("@baseDomain", this.HostName.Substring(1, this.HostName.Length - 1));
            command.Parameters.AddWithValue("@name", name);
            command.Parameters.AddWithValue("@value", value);
            // host keeps the leading dot (".dalrotia.com") while baseDomain drops it.
            command.Parameters.AddWithValue("@host", this.HostName);
            // Uses the same Windows file-time string format as the Chrome accessor.
            command.Parameters.AddWithValue("@creationTime", DateTime.UtcNow.ToFileTimeUtc().ToString());

            this.sqLiteDataAccess.Write(cookiesDatabasePath, command);
        }
    }
}
