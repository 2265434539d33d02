/*
 * Three xUnit tests run host message code against hand-written doubles. The cookie test creates an
 * empty moz_cookies table in a temporary SQLite file. It wires FirefoxCookieAccessor to fakes for
 * the cookie path, the registry, the device id and a users resource served over an
 * AcpMessageBroker, then reads the rows back keyed by name and host. The two broker tests dispatch
 * a request on a MessageBroker and block on Reply's event until a handler's answer arrives or the
 * wait times out. Reply and DeviceId are internal so that RepositoryTests can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.BrowserExtension;
using Dalrotia.OE.Communicator;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.RemoteResources;
using Xunit;
using Message = Dalrotia.OE.WinCore.Interface.Message;

namespace Dalrotia.OE.ServiceHost.Tests
{
    public class HostMessageJobTests
    {
        [Fact]
        public void Cookies_DeviceAndUserIdAreWrittenIntoFirefoxCookieDatabase()
        {
            // The temporary folder comes from ServiceHostJobTests and holds both the database and
            // the fake browser executable.
            var dir = ServiceHostJobTests.TempDir();
            var db = Path.Combine(dir, "cookies.sqlite");
            // An empty file sits at the path that the Registry double returns for any key ending
            // in firefox.exe.
            var firefox = Path.Combine(dir, "firefox.exe");
            File.WriteAllText(firefox, "");
            using (var connection = new SQLiteConnection("Data Source=" + db))
            {
                connection.Open();
                // Only the schema is created here, including the unique constraint on (name, host,
                // path, originAttributes); every row checked below must come from SetCookies.
                new SQLiteCommand("CREATE TABLE moz_cookies (id INTEGER PRIMARY KEY, baseDomain TEXT, originAttributes TEXT NOT NULL DEFAULT '', name TEXT, value TEXT, host TEXT, path TEXT, expiry INTEGER, lastAccessed INTEGER, creationTime INTEGER, isSecure INTEGER, isHttpOnly INTEGER, inBrowserElement INTEGER DEFAULT 0, sameSite INTEGER DEFAULT 0, CONSTRAINT moz_uniqueid UNIQUE (name, host, path, originAttributes))", connection).ExecuteNonQuery();
            }
            // The backend's /v2/users as the host reads it: through its broker and the WinCore users remote resource.
            var broker = new AcpMessageBroker("launcher");
            // The Users repository is registered under "backend" at /v2/users on the "launcher"
            // broker, and its single resource with Id user-7 is the value asserted below.
            new GlobalResourceProvider(broker).RegisterResourceRepository(new Users(), new ResourceLocation("backend", "/v2/users"));
            // The requester uses the same broker, so requests it makes reach the Users repository
            // registered just above.
            var users = new UsersRemoteResource(broker, new SynchronizedAcpRequester(broker));

            // The database is read right after this call returns, so the test relies on SetCookies
            // having written its rows by then.
            new FirefoxCookieAccessor(new Firefox { Cookies = db }, new SqLiteDataAccess(), new BrowserInfo(new Registry { Firefox = firefox }), new DeviceId(), users).SetCookies();

            // Keys join the cookie name and host with '@', so one name written for two hosts keeps
            // two entries; a repeated key keeps the last value read.
            var cookies = new Dictionary<string, string>();
            using (var connection = new SQLiteConnection("Data Source=" + db))
            {
                connection.Open();
                using (var reader = new SQLiteCommand("SELECT name, value, host FROM moz_cookies", connection).ExecuteReader())
                    while (reader.Read())
                        cookies[reader.GetString(0) + "@" + reader.GetString(2)] = reader.GetString(1);
            }
            // device-1 is what both DeviceId methods return.
            Assert.Equal("device-1", cookies["DEVICE_ID@.dalrotia.com"]);
            Assert.Equal("user-7", cookies["USER_ID@.dalrotia.com"]);
        }

        [Fact]
        public void LicenseUpdate_WithoutALicenseKeyIsAnsweredWithAnError()
        {
            // This builds the same broker shape as the device-id test below: a handler list over a
            // message queue plus a response handler list.
            var broker = new MessageBroker(new MessageHandlerList(new MessageQueue(100)), new ResponseMessageHandlerList());
            // The handler is not stored in a variable, so the test depends on its constructor
            // attaching it to the broker; the queue receives null for its first two arguments.
            new LicenseUpdateHandler(broker, new LicenseUpdateQueue(null, null, new CustomLicenseUpdateHelperFactory()));
            var reply = new Reply();

            // The request carries a service identifier and an executable but no licence key, and
            // Reply is passed as the handler that receives the answer.
            broker.DispatchRequestAsync(Message.CreateRequest("SVC.LICENSE.UPDATE", new LicenseUpdateMessage { ServiceIdentifier = "antivirus", Executable = "%%installLocation%%\\setup.exe" }), new Session("S-1-5-21", 1, true), reply);

            // Dispatch is asynchronous, so this waits up to 10 seconds for Reply.HandleMessage to
            // set the event.
            Assert.True(reply.Received.WaitOne(10000));
            Assert.Equal("SVC.LICENSE.UPDATE.ERROR", reply.Command);
            // The error's JSON must name the service the update was for.
            Assert.Contains("antivirus", reply.Json);
        }

        [Fact]
        public void DeviceIdType_TheTraysQueryIsAnsweredWithTheKindOfDeviceId()
        {
            // The handler ServiceHost.Initialize creates on the host's message broker.
            var broker = new MessageBroker(new MessageHandlerList(new MessageQueue(100)), new ResponseMessageHandlerList());
            new DeviceIdTypeHandler(broker);
            var reply = new Reply();
            // Unlike the licence test, the answer is caught by registering Reply for the answer
            // command, and the dispatch below passes no reply handler.
            broker.RegisterMessageHandler(reply, "SYSTRAY.GET_DEVICEID_TYPE", null);

            broker.DispatchRequestAsync(Message.CreateRequest("SYSTRAY.REQUEST_DEVICEID_TYPE"), new Session("S-1-5-21", 1, true), null);

            Assert.True(reply.Received.WaitOne(10000));
            // bool.ToString gives "True" or "False", and lowering it produces the JSON literal;
            // for example, a true UseHardwareDeviceId expects the fragment "uh":true.
            Assert.Contains("\"uh\":" + DeviceInformation.Instance.UseHardwareDeviceId.ToString().ToLower(), reply.Json);
        }

        internal sealed class Reply : IMessageHandler
        {
            /// <summary>
            /// The event is created unset and is never reset, so a second message only overwrites
            /// Command and Json.
            /// </summary>
            public readonly ManualResetEvent Received = new ManualResetEvent(false);
            public string Command, Json;
            /// <summary>
            /// Both fields are assigned before Set, so a thread woken by the event already sees
            /// them.
            /// </summary>
            public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl) { Command = command; Json = message; Received.Set(); }
        }

        private sealed class Users : BaseResourceRepository<ProfileInfoData>
        {
            /// <summary>
            /// The filter is ignored; every read returns the same single user resource of type
            /// "users".
            /// </summary>
            public override List<Resource<ProfileInfoData>> ReadAll(string filter) => new List<Resource<ProfileInfoData>> { new Resource<ProfileInfoData> { Id = "user-7", Type = "users" } };
        }

        internal sealed class DeviceId : IBackendDeviceIdProvider
        {
            /// <summary>
            /// Nothing ever raises this event.
            /// </summary>
            public event EventHandler<EventArgs> DeviceIdChanged;
            public string GetDeviceId() => "device-1";
            /// <summary>
            /// The success callback runs synchronously on the caller's thread, and the error
            /// callback is never used.
            /// </summary>
            public void GetDeviceIdAsync(Action<string> successCallback, Action<Exception> errorCallback) => successCallback("device-1");
        }

        private sealed class Firefox : IFirefoxInfo
        {
            public string Cookies;
            /// <summary>
            /// Only the cookie path carries a value; every other path getter returns null.
            /// </summary>
            public string GetCookiePath() => Cookies;
            public string GetBrowserName() => null;
            public string GetMozillaPath() => null;
            public string GetProfilesRootPath() => null;
            public string GetProfilesConfigFilePath() => null;
            public string GetDefaultProfilePath() => null;
            public string GetExtensionPath(string extensionId) => null;
            public string GetExtensionsPreferencesFilePath() => null;
        }

        /// <summary>The browser's "App Paths" registration.</summary>
        private sealed class Registry : IRegistryAccess
        {
            public string Firefox;
            public Microsoft.Win32.RegistryHive RegistryHive { get; set; }
            /// <summary>
            /// The value name is ignored: any key path ending in firefox.exe yields the fake
            /// executable's path, and every other key yields null.
            /// </summary>
            public string GetValue(string keyPath, string valueName) => keyPath.EndsWith("firefox.exe") ? Firefox : null;
            /// <summary>
            /// The registry view makes no difference to the lookup.
            /// </summary>
            public string GetValue(string keyPath, string valueName, RegistryView registryView) => GetValue(keyPath, valueName);
            /// <summary>
            /// Writes, deletes and key creation do nothing, KeyExists is always false, and sub-key
            /// queries return empty arrays.
            /// </summary>
            public void SetValue(string keyPath, string valueName, object value, RegistryView registryView) { }
            public void DeleteValue(string keyPath, string valueName) { }
            public bool KeyExists(string keyPath, RegistryView registryView) => false;
            public void CreateKey(string keyPath, RegistryView registryView) { }
            public void CreatePath(string keyPath, RegistryView registryView) { }
            public string[] GetSubKeys(string keyPath, RegistryView registryView) => new string[0];
            public IEnumerable<string> GetSubKeyPaths(string keyPath, RegistryView registryView) => new string[0];
        }
    }
}
