/*
 * Holds OAuth tokens, their expiry and several other token values kept as IDataStorage application
 * properties, exported through MEF as ITokenProvider. The OAuth access token, refresh token, login
 * URL and PermanentConnection value are cached in fields under one lock: read from storage on
 * first access, then written through on set. The expiry is stored as Unix-time text and parsed
 * lazily. The anonymous, registered and custom kit tokens aren't cached, so every access goes
 * straight to storage.
 */
namespace Dalrotia.OE.WinCore
{
    using System;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using ServiceStack.Text;
    using Interface;

    [Export(typeof(ITokenProvider))]
    public class TokenProvider : ITokenProvider
    {
        private readonly IDataStorage dataStorage;

        /// <summary>
        /// Set once the expiry has been looked up, so a missing or unparsable stored value isn't
        /// re-read on every access. DeleteOauthAccessToken resets it.
        /// </summary>
        private bool expirationDateWasRead;

        private string oauthAccessToken, oauthRefreshToken, oauthLoginUrl, permanentConnection;
        /// <summary>
        /// Null means either not loaded yet or no expiry; expirationDateWasRead tells these apart.
        /// </summary>
        private DateTime? oauthAccessTokenExpirationDate;

        /// <summary>
        /// Guards the cached OAuth fields and their storage calls. GetAccessTokenAsBearer takes it
        /// again through OauthAccessToken, which works because Monitor locks are reentrant.
        /// </summary>
        private readonly object oauthLockObject = new object();

        [ImportingConstructor]
        public TokenProvider(IDataStorage dataStorage)
        {
            this.dataStorage = dataStorage;
        }

        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        public string OauthAccessToken
        {
            get
            {
                lock (this.oauthLockObject)
                {
                    // Null means not cached, so a null from storage is re-read each time.
                    return this.oauthAccessToken
                           ?? (this.oauthAccessToken = this.dataStorage.GetApplicationProperty("oAuthAccessToken"));
                }
            }

            set
            {
                lock (this.oauthLockObject)
                {
                    this.oauthAccessToken = value;
                    this.dataStorage.SetApplicationProperty("oAuthAccessToken", value);
                }
            }
        }

        /// <summary>
        /// Gets the expiration date of the access token.
        /// </summary>
        public DateTime? OuathAccessTokenExpirationDate
        {
            get
            {
                lock (this.oauthLockObject)
                {
                    if (this.oauthAccessTokenExpirationDate.HasValue || this.expirationDateWasRead)
                    {
                        return this.oauthAccessTokenExpirationDate;
                    }

                    double expirationDate;
                    // The stored value is a Unix-time number as text. A missing or non-numeric
                    // value leaves the expiry null.
                    if (double.TryParse(this.dataStorage.GetApplicationProperty("oAuthAccessTokenExpireDate"), out expirationDate))
                    {
                        try
                        {
                            // FromUnixTime can throw for values outside the DateTime range; the
                            // catch leaves the expiry null instead of failing the getter.
                            this.oauthAccessTokenExpirationDate = expirationDate.FromUnixTime();
                        }
                        catch
                        {
                            // keep null as expiration date
                        }
                    }

                    this.expirationDateWasRead = true;
                    return this.oauthAccessTokenExpirationDate;
                }
            }

            set
            {
                this.oauthAccessTokenExpirationDate = value;

                // A non-null value makes the getter return it without reading storage. Null
                // deletes the stored property, so a later read finds nothing and settles on null.
                if (value.HasValue)
                {
                    // Serialized with the invariant culture so the text doesn't depend on the
                    // machine's number format.
                    this.dataStorage.SetApplicationProperty("oAuthAccessTokenExpireDate", value.Value.ToUnixTime().ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    this.dataStorage.DeleteApplicationProperty("oAuthAccessTokenExpireDate");
                }
            }
        }

        /// <summary>
        /// Gets the refresh token.
        /// </summary>
        public string OauthRefreshToken
        {
            get
            {
                lock (this.oauthLockObject)
                {
                    return this.oauthRefreshToken
                           ?? (this.oauthRefreshToken = this.dataStorage.GetApplicationProperty("oAuthRefreshToken"));
                }
            }

            set
            {
                lock (this.oauthLockObject)
                {
                    this.oauthRefreshToken = value;
                    this.dataStorage.SetApplicationProperty("oAuthRefreshToken", value);
                }
            }
        }

        /// <summary>
        /// Gets the login url.
        /// </summary>
        public string OauthLoginUrl
        {
            get
            {
                lock (this.oauthLockObject)
                {
                    return this.oauthLoginUrl ?? (this.oauthLoginUrl = this.dataStorage.GetApplicationProperty("oAuthLoginUrl"));
                }
            }

            set
            {
                lock (this.oauthLockObject)
                {
                    this.oauthLoginUrl = value;
                    this.dataStorage.SetApplicationProperty("oAuthLoginUrl", value);
                }
            }
        }

        public string PermanentConnection
        {
            get
            {
                lock (this.oauthLockObject)
                {
                    return this.permanentConnection ?? (this.permanentConnection = this.dataStorage.GetApplicationProperty("PermanentConnection"));
                }
            }

            set
            {
                lock (this.oauthLockObject)
                {
                    this.permanentConnection = value;
                    this.dataStorage.SetApplicationProperty("PermanentConnection", value);
                }
            }
        }

        /// <summary>
        /// Not cached: each read calls storage, so a value written elsewhere under the same key is
        /// seen at once. There is no setter here.
        /// </summary>
        public string AnonymousToken
        {
            get
            {
                return this.dataStorage.GetApplicationProperty("anonymoustoken");
            }
        }

        /// <summary>
        /// Read and written straight through under the key "token", without the OAuth lock.
        /// </summary>
        public string RegisteredToken
        {
            get
            {
                return this.dataStorage.GetApplicationProperty("token");
            }

            set
            {
                this.dataStorage.SetApplicationProperty("token", value);
            }
        }

        public string CustomKitToken
        {
            get
            {
                return this.dataStorage.GetApplicationProperty("customKitToken");
            }
        }

        public void DeleteAnonymousToken()
        {
            this.dataStorage.DeleteApplicationProperty("anonymoustoken");
        }

        public void DeleteRegisteredToken()
        {
            this.dataStorage.DeleteApplicationProperty("token");
        }

        public void DeleteCustomKitToken()
        {
            this.dataStorage.DeleteApplicationProperty("customKitToken");
        }

        /// <summary>
        /// Gets the access token as bearer.
        /// </summary>
        public string GetAccessTokenAsBearer()
        {
            lock (this.oauthLockObject)
            {
                string token = this.OauthAccessToken;
                // A null or empty token yields an empty string rather than a bare "Bearer "
                // prefix; for example, token "abc" gives "Bearer abc".
                return string.IsNullOrEmpty(token) ? string.Empty : string.Concat("Bearer ", token);
            }
        }

        public void DeleteOauthAccessToken()
        {
            lock (this.oauthLockObject)
            {
                // Clears the cached token and expiry and resets expirationDateWasRead, so the next
                // reads go back to storage, where both properties are then deleted.
                this.oauthAccessToken = null;
                this.oauthAccessTokenExpirationDate = null;
                this.expirationDateWasRead = false;
                this.dataStorage.DeleteApplicationProperty("oAuthAccessToken");
                this.dataStorage.DeleteApplicationProperty("oAuthAccessTokenExpireDate");
            }
        }

        public void DeleteOauthRefeshToken()
        {
            lock (this.oauthLockObject)
            {
                // Clearing the field makes the next OauthRefreshToken read query storage again.
                this.oauthRefreshToken = null;
                this.dataStorage.DeleteApplicationProperty("oAuthRefreshToken");
            }
        }
    }
}
