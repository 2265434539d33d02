/*
 * Exposes the firewall manager's operations to the script of a hosted HTML page. The page calls
 * public methods with strings, numbers, bools and script objects, and gets back JSON strings built
 * by one shared JavaScriptSerializer. Firewall reads and changes go through the SDK factory,
 * settings flags through the product settings singleton, and window actions through the main
 * application. List queries store their results per listId chosen by the page, so later calls that
 * pass only a listId and a Guid act on that stored snapshot. The audit list is stored the same way
 * for the repair calls, and long queries run on pool threads and push results back through a
 * script function or callback run on the browser's thread.
 */
using Dalrotia.FirewallManager.Core.DataTypes.Entities;
using Dalrotia.FirewallManager.Core.DataTypes.Interfaces;
using Dalrotia.FirewallManager.Core.FirewallProduct;
using Dalrotia.FirewallManager.Core.Utils;
using Dalrotia.FirewallManager.FirewallSdk;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Dalrotia.Shared.Core;
using Dalrotia.Shared.Core.DataTypes;
using Dalrotia.Shared.Core.Extensions;
using Dalrotia.Shared.Core.Utils;

namespace Dalrotia.FirewallManager.CodeBehind
{

    /// <summary>
    /// COM visibility lets the hosting browser expose this object to page script, so every public
    /// member here is callable from the page.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class JavascriptFacade
    {
        /// <summary>
        /// Shared by all instances; most methods write their failures here and turn them into an
        /// empty, false or non-zero return instead of passing an exception to the page.
        /// </summary>
        protected static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #region [ Manage Data ]

        /// <summary>
        /// hold a copy of the current list of active AuditIssue entries, which are
        /// a result of an user navigation from step to step in usenary
        /// </summary>
        private IList<FwAuditResult> persistedListOfAuditIssues;

        /// <summary>
        /// hold a persisted list of FwRule entries for each user navigation step
        /// </summary>
        private readonly Dictionary<string, IList<FwRule>> persistedListOfRules =
            new Dictionary<string, IList<FwRule>>();

        /// <summary>
        /// hold a persisted list of event log entries for each user navigation step
        /// </summary>
        private readonly Dictionary<string, IList<EventLogObject>> persistedListOfEvents =
            new Dictionary<string, IList<EventLogObject>>();

        /// <summary>
        /// hold a persisted list of fw programs for each user navigation step
        /// </summary>
        private readonly Dictionary<string, IList<FwProgram>> persistedListOfPrograms =
            new Dictionary<string, IList<FwProgram>>();

        #endregion

        /// <summary>
        /// The serializer built here is also handed to the LanguageController, so both produce JSON
        /// under the same length limit; 209715200 is 200 × 1024 × 1024, and the serializer counts
        /// that limit in characters of JSON text. The per-list dictionaries start empty, so lookups
        /// by listId find nothing until a matching persisting query has run.
        /// </summary>
        public JavascriptFacade(IBrowserControl browser, IMainApplication mainApplication)
        {
            this.Browser = browser;
            this.MainApplication = mainApplication;
            this.ScriptSerializer = new JavaScriptSerializer {MaxJsonLength = 209715200}; // 200 mb should be enough
            this.Lng = new LanguageController(ScriptSerializer);
        }

        public LanguageController Lng { get; set; }

        #region [ private properties ]
        private JavaScriptSerializer ScriptSerializer { get; set; }

        private IBrowserControl Browser { get; set; }

        private IMainApplication MainApplication { get; set; }
        #endregion

        #region [ Application calls ]

        /// <summary>
        /// Debug-level sink for messages from the page script; it changes no state.
        /// </summary>
        public void JsLog(string logText)
        {
            Logger.Debug("JSlog -> {0}", logText);
        }

        /// <summary>
        /// Shows a single-selection .exe picker and returns the chosen full path, or an empty
        /// string when the dialog is cancelled. The dialog runs through the main application's
        /// invoke helper, and the calling thread polls every 100 ms, returning only after the
        /// delegate has set done.
        /// </summary>
        public string BrowseForApplication()
        {
            bool done = false;
            string result = string.Empty;

            MainApplication.InvokeIfNecessary(new MethodInvoker(() =>
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Multiselect = false;
                ofd.Filter = "Applications (*.exe)|*.exe";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // With Multiselect off, FileNames holds exactly the one chosen file.
                    result = ofd.FileNames[0];
                }
                done = true;
            }));

            while (!done)
            {
                Thread.Sleep(100);
            }

            return result;
        }

        /// <summary>
        /// Wraps the helper's base64 text in a PNG data URI, e.g. content "XYZ" becomes
        /// "data:image/png;base64,XYZ"; when the helper returns null the page gets an empty string.
        /// </summary>
        public string GetApplicationImage(string path)
        {
            string result = string.Empty;

            MainApplication.InvokeIfNecessary(new MethodInvoker(() =>
            {
                string content = BinaryFileManager.GetImageSourceFromPathAsBase64ByteArray(path);
                if (content != null)
                {
                    result = $"data:image/png;base64,{content}";
                }
            }));

            return result;
        }

        /// <summary>
        /// Called by the page when a view becomes visible. The id may arrive with a leading '#', so
        /// "#navSettings" and "navSettings" behave alike, and only the settings view triggers
        /// anything. The welcome dialog is tried first, and the feedback prompt is checked only
        /// when no welcome dialog was shown in this call, so at most one of the two appears per
        /// call.
        /// </summary>
        public void ViewReady(string viewId)
        {
            var cleanViewId = viewId.TrimStart('#');

            if (cleanViewId == "navSettings")
            {
                if (!CheckForWelcomeDialog())
                {
                    CheckForFeedbackView();
                }
            }
        }

        /// <summary>
        /// new browser window with special query url 
        /// </summary>
        /// <param name="url"></param>
        public void NewFeedbackBrowserWindows(string url)
        {
            try
            {
                // check if we really have a url 
                if (!string.IsNullOrWhiteSpace(url) && url.IsUrl())
                {
                    var iso639Language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                    var productVersion = ProductInfo.CurrentVersion;
                    var deviceId = DeviceInfo.GetDalrotiaDeviceId();
                    var productId = 1764; // needed a new global product id -> hard coded for now!
                    var osVersion = Misc.GetOsVersion();

                    // url is a composite format template: {0} to {5} receive device id, product
                    // id, product version, two-letter language, install type and OS version, e.g.
                    // a template ending "l={3}" gets "en" under an English culture. The IsUrl
                    // check runs on the template, and NewBrowserWindows checks the formatted
                    // result again; an index above 5 or unbalanced braces makes String.Format
                    // throw, which the catch logs.
                    var urlWithQueryParameter = String.Format(url,
                        deviceId, // 0    device id
                        productId, // 1   product id 
                        productVersion, // 2    product version
                        iso639Language, // 3    iso639 language
                        "windows", // 4    install type
                        osVersion); // 5      os version

                    NewBrowserWindows(urlWithQueryParameter);
                }
                else
                {
                    Logger.Error("Invalid product url found. Unable to open it in browser");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// open a new windows with a new browser window
        /// </summary>
        /// <param name="url"></param>
        public void NewBrowserWindows(string url)
        {
            // Opens the url with the shell's default handler through Process.Start; strings
            // failing the IsUrl check are only logged, and any exception from the start is logged
            // and swallowed, so the page never sees a failure.
            try
            {
                // check if we really have a url 
                if (!string.IsNullOrWhiteSpace(url) && url.IsUrl())
                {
                    System.Diagnostics.Process.Start(url);
                }
                else
                {
                    Logger.Error("Invalid product url found. Unable to open it in browser");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Sends one serialized TimedNotification to the page's callbackDisplayTimedText function.
        /// Two time values are special: -1 maps to the 4000 ms default and 0 to 180000 ms, three
        /// minutes; every other value, including other negatives, passes through unchanged.
        /// </summary>
        public void DisplayTimedNotification(EMessageType type, string text, string resourceId, string uniqueId, int timeInMSec = 4000)
        {
            if (timeInMSec == -1) timeInMSec = 4000;
            if (timeInMSec == 0) timeInMSec = 180000;

            var noti = new TimedNotification {Type = type, Text = text, ResourceId = resourceId, UniqueId = uniqueId, Time = timeInMSec};

            string serializedparameter = ScriptSerializer.Serialize(noti);

            // Routing ExecuteScript through the browser's invoke helper lets this method be called
            // from any thread.
            this.Browser.InvokeIfNecessary(new MethodInvoker(() =>
            {
                this.Browser.ExecuteScript("callbackDisplayTimedText", serializedparameter);
            }));
        }
        #endregion

        /// <summary>
        /// Drag, close and minimize are only signalled by the page; the window work runs through
        /// the main application's invoke helper on its UI thread.
        /// </summary>
        public void MouseOnHeaderDownEvent()
        {
            // run on UI thread, otherwise it might blow up
            MainApplication.InvokeIfNecessary(new MethodInvoker(() =>
            {
                this.MainApplication.MoveMe();
            }));
        }

        public void CloseApplication()
        {
            // run on UI thread, otherwise it might blow up
            MainApplication.InvokeIfNecessary(new MethodInvoker(() =>
            {
                this.MainApplication.CloseMe();
            }));
        }

        /// <summary>
        /// Sends the first entry of the launcher command table over the named pipe when a pipe is
        /// available; a null pipe means nothing is sent and no notice is shown. When an exception
        /// reaches the catch, the page shows the "global.error.noConnection" resource for 3000 ms.
        /// </summary>
        public void OnUserClicked()
        {
            try
            {
                // run on UI thread, otherwise it might blow up
                MainApplication.InvokeIfNecessary(new MethodInvoker(() =>
                {
                    var t = NamedPipeToLauncher.Instance.GetNamedPipeToLauncher();
                    t?.SendMessage(NamedPipeToLauncher.LauncherCommands[0]); // open account sites 
                }));
            }
            catch (Exception ex)
            {
                DisplayTimedNotification(EMessageType.MessageError, null, "global.error.noConnection", null, 3000);
                Logger.Error(ex);
            }
        }

        public void OnHelpClicked(string url)
        {
        }

        public void MinimizeApplication()
        {
            // run on UI thread, otherwise it might blow up
            MainApplication.InvokeIfNecessary(new MethodInvoker(() =>
            {
                this.MainApplication.MinimizeMe();
            }));
        }

        /// <summary>
        /// The page asks before closing, and the answer is unconditionally true.
        /// </summary>
        public bool CanCloseApplication()
        {
            return true;
        }

        public string GetVersionInformation()
        {
            return ProductInfo.CurrentVersion;
        }

        /// <summary>
        /// Second step of the one-time feedback prompt: UpdateFeedbackState moves the stored state
        /// from HasNotBeenDisplayed to MakyveChoiceWillShow, and this method moves it on to
        /// HasBeenDisplayed and asks the page to show the prompt. The state is saved before the
        /// script runs, so the prompt is requested once even if the view opens again.
        /// </summary>
        public void CheckForFeedbackView()
        {
            // only once to change from SHOW TO DONT SHOW AGAIN
            if (ProductSettings.Instance.GetFeedbackState() == ProductSettingsEntity.FeedbackStateMode.FeedbackMakyveChoiceWillShow)
            {
                ProductSettings.Instance.SaveFeedbackState(ProductSettingsEntity.FeedbackStateMode.FeedbackHasBeenDisplayed);

                // call this now
                // run on UI thread, otherwise it might blow up
                Browser.InvokeIfNecessary(new MethodInvoker(() =>
                {
                    Browser.ExecuteScript("callbackShowFeedback");
                }));
            }
        }

        /// <summary>
        /// Shows the welcome dialog on the first call only: the ignore flag is saved as true before
        /// the script runs, and later calls find it set and return false. The result lets ViewReady
        /// skip the feedback check on the call that showed the welcome dialog.
        /// </summary>
        public bool CheckForWelcomeDialog()
        {
            if (!ProductSettings.Instance.GetIgnoreWelcomeNotification())
            {
                ProductSettings.Instance.SaveIgnoreWelcomeNotification(true);

                // call this now
                // run on UI thread, otherwise it might blow up
                Browser.InvokeIfNecessary(new MethodInvoker(() =>
                {
                    Browser.ExecuteScript("callbackShowWelcomeDialog");
                }));

                return true;
            }

            return false;
        }

        /// <summary>
        /// First step of the feedback chain, called after successful changes such as rule add,
        /// delete or state change, program exception, repair and firewall switch. Only
        /// HasNotBeenDisplayed is advanced, so repeated calls leave later states alone.
        /// </summary>
        public void UpdateFeedbackState()
        {
            // only once to change from SHOW TO DONT SHOW AGAIN
            if (ProductSettings.Instance.GetFeedbackState() == ProductSettingsEntity.FeedbackStateMode.FeedbackHasNotBeenDisplayed)
            {
                ProductSettings.Instance.SaveFeedbackState(ProductSettingsEntity.FeedbackStateMode.FeedbackMakyveChoiceWillShow);
            }
        }

        /// <summary>
        /// check the internal state if the user either wants or do not wants
        /// to see the mouse over help infos
        /// </summary>
        /// <returns></returns>
        public bool GetDisplayHelpState(int group)
        {
            // The group number goes straight to the settings store, which keeps a separate show or
            // hide flag for each group.
            return ProductSettings.Instance.GetDisplayHelpState(group);
        }

        /// <summary>
        /// Save the user preference if he wants to see or not the mouse position help
        /// </summary>
        /// <param name="group">help group</param>
        /// <param name="state">true = show help, false do not show it</param>
        /// <returns></returns>
        public bool SaveDisplayHelpState(int group, bool state)
        {
            return ProductSettings.Instance.SaveDisplayHelpState(group, state);
        }

        /// <summary>
        /// get the data holding the mouse position information -> this will be saved in localized resource files
        /// this method will provide a collection of 
        /// textId -> is a resource id (global.deviceName), which will be replaced by the real value
        /// popupId -> is the popup/main page id where this should go (d_dashboard, p_rulesview,p_alloweddenied), they must match with the right html page id
        /// xpos -> is the left top corner x positon of the popup window
        /// ypos -> is the left top corner y positon of the popup window
        /// pathIds -> is the path where the position information should go to 
        /// </summary>
        /// <returns></returns>
        public string GetOnScreenHelpData()
        {
            try
            {
                // Reads the help definition from resources and prepends the points of the entry
                // whose pathId is "commonPath" to every other path, e.g. commonPath [a, b] and
                // path X [c] give X [a, b, c].
                var helpData = HelperLanguage.GetFileContentFromResource("Help\\helpDefinition.json", true);

                var deSerializedObject = ScriptSerializer.Deserialize<OnScreenHelpDataTable>(helpData);

                // add common help points to the points section
                var defaultPoints = deSerializedObject.helpPath.FirstOrDefault(x => x.pathId == "commonPath");

                if (defaultPoints != null)
                {
                    // The common points are copied to an array first, so inserting into other
                    // paths never touches the source list and commonPath itself is skipped. Only
                    // when a commonPath entry exists is the data serialized again; otherwise the
                    // resource text is returned exactly as read.
                    var points = defaultPoints.pathValues.ToArray();
                    foreach (OnScreenHelpDataTable.StringTableHelpPath helpPath in deSerializedObject.helpPath)
                    {
                        if (helpPath.pathId != "commonPath")
                        {
                            helpPath.pathValues.InsertRange(0, points);
                        }
                    }

                    // serialize back to string
                    helpData = ScriptSerializer.Serialize(deSerializedObject);
                }

                return helpData;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            // Any read or parse failure is logged and leaves the page with an empty string.
            return string.Empty;
        }


        public string GetWelcomeData()
        {
            try
           {
                // Returns the welcome resource text without parsing it; a missing or unreadable
                // resource yields an empty string after logging.
                var strWelcomeData = HelperLanguage.GetFileContentFromResource("Lng\\welcomeV1.json", true);

                return strWelcomeData;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return string.Empty;
        }

        #region [ private methods ]
        /// <summary>
        /// Triggers a refresh of the rules view
        /// </summary>
        internal void RefreshRulesView()
        {
            // Asks the page to reload its advanced rules view; called after rule changes so the
            // list shows the firewall's new state.
            this.Browser.ExecuteScript("refreshPage_RulesAdvanced");
        }

        internal void RefreshProgramView()
        {
            // Same for the program page; callers use it only when the changed rule has the
            // Application classification.
            this.Browser.ExecuteScript("refreshPage_ProgramView");
        }
        #endregion

        public bool ValidPort(string portString)
        {
            // These wrappers let the page reuse NetworkValidation for form input; ValidIp passes
            // allowRange as true unless the page sends false.
            return NetworkValidation.ValidPort(portString);
        }

        public bool ValidIpRange(string ipStringFrom, string ipStringTo)
        {
            return NetworkValidation.ValidIpRange(ipStringFrom, ipStringTo);
        }

        public bool ValidIp(string ipString, bool allowRange = true)
        {
            return NetworkValidation.ValidIp(ipString, allowRange);
        }

        public bool ValidRuleName(string ruleName)
        {
            // A name is valid when it has at least one non-whitespace character; InvalidRuleName
            // gives the same test in reverse form.
            return !string.IsNullOrWhiteSpace(ruleName);
        }

        public bool ValidPath(string path)
        {
            try
            {
                // Accepts only fully qualified paths that name a file. GetFullPath expands
                // relative input against the current directory, so "app.exe" becomes a different
                // string and fails, while "C:\Tools\app.exe" matches itself after trimming and
                // lower-casing. A path ending in a separator has an empty file name and fails;
                // null or input GetFullPath rejects throws and ends in false.
                string fullPath = System.IO.Path.GetFullPath(path);
                if (fullPath.Trim().ToLower() != path.Trim().ToLower())
                    return false;

                if (System.IO.Path.GetFileName(path).Length <= 0)
                    return false;
                return true;
            }
            catch (System.Exception) { }

            return false;
        }

        public string InvalidRuleName(string ruleName)
        {
            // Returns an empty string for a blank name and null for any other, so a non-null
            // result marks an invalid name.
            return string.IsNullOrWhiteSpace(ruleName) ? string.Empty : null;
        }

        #region [ Programms & Events ]

        /// <summary>
        /// Returns the details of all captured firewall events
        /// </summary>
        /// <returns></returns>
        public string GetAvailableEvents()
        {
            var events = EventLogFilter.GetAvailableEvents();
            return ScriptSerializer.Serialize(events);
        }

        public string GetFirewallEvents(int daysFromNow)
        {
            // Entries come from the filter for the daysFromNow window, ordered by Occurrence
            // descending; none gives an empty string rather than "[]". Nothing is stored, so
            // GetFirewallEventDetails cannot look these entries up.
            List<EventLogObject> groupedEvents = new EventLogFilter().FilterKnownEvents(daysFromNow).OrderByDescending(x=> x.Occurrence).ToList();

            if (groupedEvents.Count != 0)
            {
                return ScriptSerializer.Serialize(groupedEvents.ToArray());
            }

            return string.Empty;
        }

        public string GetFirewallEventDetails(string listId, string guid)
        {
            EventLogObject item = null;
            // Looks up one entry by Guid in the snapshot stored under listId by the list-based
            // event queries; returns null when that list was never stored or the Guid is not in
            // its latest snapshot.
            if (persistedListOfEvents.ContainsKey(listId))
            {
                item = persistedListOfEvents[listId].FirstOrDefault(x => x.Guid == guid);
            }

            return item != null ? ScriptSerializer.Serialize(item) : null;
        }

        public async void GetFirewallEventsAsyncSaved(string listId, string eventIds, int daysFromNow, string callBackName)
        {
            // The query runs on a pool thread and this async void method returns to the page at
            // the await; afterwards callBackName is run on the browser's thread with the JSON, or
            // with an empty string when nothing matched or the query failed.
            var task = Task.Run(() =>
            {
                return GetSerializedEventDetailsSaved(listId, eventIds, daysFromNow, callBackName);
            });

            string jsonizedParameter = await task;

            // browser.excuteScript has previously been run on an UI thread -> we have to use
            // a synchronized approach over here -> the call to Browser.Execute() must run on the broser/UI thread
            // always run on UI thread, otherwise it might blow up
            Browser.InvokeIfNecessary(new MethodInvoker(() =>
            {
                Browser.ExecuteScript(callBackName, jsonizedParameter);
            }));
        }

        public string GetSerializedEventDetailsSaved(string listId, string eventIds, int daysFromNow, string callBackName)
        {
            string result = string.Empty;

            try
            {
                // The extension method turns the eventIds string into the ids to filter on. The
                // result is stored under listId even when empty, replacing the earlier snapshot,
                // so GetFirewallEventDetails sees only the latest query. Every exception is
                // swallowed and gives an empty string, the same as no matches; a failure before
                // the store leaves the earlier snapshot in place.
                int[] searchEvents = eventIds.ConvertStringToIntArray();
                List<EventLogObject> groupedEvents = new EventLogFilter().FilterEvents(searchEvents, daysFromNow).OrderByDescending(x=> x.Occurrence).ToList();

                if (groupedEvents.Count != 0)
                {
                    result = ScriptSerializer.Serialize(groupedEvents.ToArray());
                }

                // save a copy
                if (persistedListOfEvents.ContainsKey(listId))
                {
                    persistedListOfEvents[listId] = groupedEvents;
                }
                else
                {
                    persistedListOfEvents.Add(listId, groupedEvents);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return result;
        }

        /// <summary>
        /// Async version of GetFirewallEvents
        /// </summary>
        public void GetFirewallEventsAsync(string listId, string eventIds, int daysFromNow, string progName, string callBackName)
        {
            // Like GetFirewallEventsAsyncSaved, but narrowed by progName and with a timeout: the
            // query task runs the callback itself when done, while a second task watches it.
            var task = Task.Run(() =>
            {
                string jsonizedParameter = string.Empty;

                try
                {
                    int[] searchEvents = eventIds.ConvertStringToIntArray();
                    List<EventLogObject> groupedEvents = new EventLogFilter().FilterEvents(searchEvents, daysFromNow, progName).OrderByDescending(x=> x.Occurrence).ToList();

                    if (groupedEvents.Count != 0)
                    {
                        jsonizedParameter = ScriptSerializer.Serialize(groupedEvents.ToArray());
                    }

                    // save a copy
                    if (persistedListOfEvents.ContainsKey(listId))
                    {
                        persistedListOfEvents[listId] = groupedEvents;
                    }
                    else
                    {
                        persistedListOfEvents.Add(listId, groupedEvents);
                    }
                }
                catch (Exception)
                {
                    // ignored
                }

                // browser.excuteScript has previously been run on an UI thread -> we have to use
                // a synchronized approach over here -> the call to Browser.Execute() must run on the broser/UI thread
                // always run on UI thread, otherwise it might blow up
                Browser.InvokeIfNecessary(new MethodInvoker(() =>
                {
                    Browser.ExecuteScript(callBackName, jsonizedParameter);
                }));
            });

            // The query gets 15000 ms, fifteen seconds; if it has not finished, the watcher runs
            // the callback with an empty string and logs a timeout. The query task is not
            // cancelled, so its own callback can still reach the page later with the real result.
            var waitTimeSeconds = TimeSpan.FromMilliseconds(15000);

            Task.Run(() =>
            {
                if (!task.Wait(waitTimeSeconds))
                {
                    Browser.InvokeIfNecessary(new MethodInvoker(() =>
                    {
                        Browser.ExecuteScript(callBackName, string.Empty);
                        Logger.Error("Timeout getting Events!");
                    }));
                }
            });
        }

        public string GetListOfKnownPrograms()
        {
            // check if user has programms in his startmenu
            var collectedPrograms = StartmenuProgramCollector.Collect();
            // Serializes whatever the start-menu collector returns; unlike the rule queries,
            // nothing is stored or filtered.
            return ScriptSerializer.Serialize(collectedPrograms.ToArray());
        }
        #endregion

        #region [ Recommendations ]

        public string GetRecommendedSettingsStatus()
        {
            try
            {
                // run the audit and get the results
                IList<FwAuditResult> list = SdkFactory.GetFirewallAuditor().AuditFirewall();
                if (list != null && list.Count != 0)
                {
                    Telemetry tm = new Telemetry();
                    tm.SendEventToMixpanel(Telemetry.SendMode.OnlyTrueTelemetryServer,Telemetry.EventId.RecommendedSettingsShown, new Dictionary<string, object>()
                    {
                        ["Count"] = (object)list.Count
                    });
                    persistedListOfAuditIssues = list; // persist
                    return ScriptSerializer.Serialize(list.ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }

            // all is ok
            return string.Empty;
        }

        public bool RepairAllIssues()
        {
            try
            {
                // apply repairs for all recognized audit issues
                foreach (FwAuditResult issue in persistedListOfAuditIssues)
                {
                    issue.ExecuteRepairAction();
                }

                Telemetry tm = new Telemetry();
                tm.SendEventToMixpanel(Telemetry.SendMode.OnlyTrueTelemetryServer,Telemetry.EventId.RecommendedSettingsSelected, new Dictionary<string, object>()
                {
                    ["Issues"] = (object)0
                });
                UpdateFeedbackState();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }

            // report success
            return true;
        }

        public int GetCountOfIssues()
        {
            // Counts the stored audit list, which RepairIssue shrinks one entry at a time; no new
            // audit runs here.
            return persistedListOfAuditIssues.Count;
        }

        /// <summary>
        /// repairs a single audit issue and passes the result to the callback
        /// </summary>
        public void RepairIssue(string issue, object callback)
        {
            // run as a task
            Task.Run(() =>
            {
                bool result;

                try
                {
                    // get the index of the issue we're working with in this round of interaction
                    var auditIssue = ScriptSerializer.Deserialize<FwAuditResult>(issue);

                    var myEntity = persistedListOfAuditIssues.FirstOrDefault(x => x.Guid == auditIssue.Guid);

                    Thread.Sleep(400); // small delay for high frequency HTML5 transitions

                    if (myEntity != null)
                    {
                        myEntity.ExecuteRepairAction();
                        // Removing the repaired entry keeps GetCountOfIssues and RepairAllIssues
                        // from counting or repairing it again.
                        persistedListOfAuditIssues.Remove(myEntity);
                        Telemetry tm = new Telemetry();
                        tm.SendEventToMixpanel(Telemetry.SendMode.OnlyTrueTelemetryServer,Telemetry.EventId.RecommendedSettingsSelected,new Dictionary<string, object>()
                        {
                            ["Issues"] = (object)1
                        });
                        UpdateFeedbackState();
                    }

                    result = true;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    result = false;
                }

                // execute the callback and pass back the result
                this.Browser.InvokeIfNecessary(new MethodInvoker(() =>
                {
                    this.Browser.ExecuteCallback(callback, new object[] { result });
                }));
            });
        }

        #endregion

        #region [ Main firewall status ]
        public bool GetFirewallStatus(int profile)
        {
            // Profiles arrive as ints cast straight to FwProfileType, so the page's numbers must
            // match that enum's values; every profile method below uses the same cast.
            return SdkFactory.GetFirewallSdk().IsFirewallEnabledForProfile((FwProfileType)profile);
        }

        public bool SetFirewallStatus(int profile, bool status)
        {
            // Telemetry and the feedback state update run only after the SDK call succeeds; any
            // exception is logged and turns into false.
            var sdk = SdkFactory.GetFirewallSdk();

            try
            {
                if (status)
                {
                    sdk.EnableFirewallForProfile((FwProfileType)profile);
                }
                else
                {
                    sdk.DisableFirewallForProfile((FwProfileType)profile);
                }

                Telemetry tm = new Telemetry();
                tm.SendEventToMixpanel(Telemetry.SendMode.OnlyTrueTelemetryServer,Telemetry.EventId.EnableFirewalldebug);
                UpdateFeedbackState();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }

            return true;
        }

        public bool GetNotificationStatus(int profile)
        {
            return SdkFactory.GetFirewallSdk().AreNotificationsEnabledForProfile((FwProfileType)profile);
        }

        public bool SetNotificationsStatus(int profile, bool status)
        {
            // Same pattern as SetFirewallStatus, without telemetry or a feedback state update.
            var sdk = SdkFactory.GetFirewallSdk();

            try
            {
                if (status)
                {
                    sdk.EnableNotificationsForProfile((FwProfileType)profile);
                }
                else
                {
                    sdk.DisableNotificationsForProfile((FwProfileType)profile);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }

            return true;
        }

        public int GetInboundConnectionStatus(int profile)
        {
            // The inbound option is returned as its int value, and SetInboudConnectionStatus takes
            // that int back and casts it to FwInboundConnectionOption.
            return (int)SdkFactory.GetFirewallSdk().GetInboundConnectionStatus((FwProfileType)profile);
        }

        public bool SetInboudConnectionStatus(int profile, int status)
        {
            var sdk = SdkFactory.GetFirewallSdk();

            try
            {
                sdk.SetInboudConnectionStatus((FwProfileType)profile, (FwInboundConnectionOption)status);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }

            return true;
        }

        public string GetPossibleProfiles()
        {
            // A null list from the SDK becomes an empty string; any other list, even an empty one,
            // becomes a JSON array, and GetActiveProfiles follows the same rule.
            var profiles = SdkFactory.GetFirewallSdk().GetPossibleProfiles();

            if (profiles != null)
            {
                return ScriptSerializer.Serialize(profiles.ToArray());
            }

            return string.Empty;
        }

        public string GetActiveProfiles()
        {
            var profiles = SdkFactory.GetFirewallSdk().GetActiveProfiles();

            if (profiles != null)
            {
                return ScriptSerializer.Serialize(profiles.ToArray());
            }

            return string.Empty;
        }

        public bool GetDomainManagedStatus()
        {
            return SdkFactory.GetFirewallSdk().IsDomainManaged();
        }
        #endregion

        #region [ Rule ]

        /// <summary>
        /// This is also used to fill the list to the rules view
        /// </summary>
        /// <param name="listId"></param>
        /// <param name="async"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public string GetAndPersistAllRules(string listId, bool async, object filter)
        {
            // Reads every rule and, for a non-blank listId, stores the list so RemoveRule and
            // ModifyRuleState can find rules by Guid later; with a blank listId nothing is stored
            // and those calls find nothing. With async false the JSON is returned, "[]" for zero
            // rules; with async true it is pushed to showAllRules and the caller gets an empty
            // string, as it does when the SDK returns null.
            var rules = SdkFactory.GetFirewallSdk().GetAllRules();

            if (rules != null)
            {
                // save out list of rules for the next call to be used
                if (!string.IsNullOrWhiteSpace(listId))
                {
                    if (persistedListOfRules.ContainsKey(listId))
                    {
                        persistedListOfRules[listId] = rules;
                    }
                    else
                    {
                        persistedListOfRules.Add(listId, rules);
                    }
                }

                var computedWasheQuery = ScriptSerializer.Serialize(rules.ToArray());

                if (!async)
                {
                    return computedWasheQuery;
                }

                this.Browser.ExecuteScript("showAllRules", computedWasheQuery);
            }

            return string.Empty;
        }

        public void GetAndPersistAllRulesAsync(string listId, object filter, object callback)
        {
            // get all rules which should be displayed to the user
            Task.Run(() =>
            {
                // Pool-thread version that stores the rules the same way, then runs the callback
                // on the browser's thread with the JSON, or with an empty string for a null or
                // zero-rule result instead of "[]".
                var rules = SdkFactory.GetFirewallSdk().GetAllRules();

                string jsonizedParameter = string.Empty;

                if (rules != null)
                {
                    // save out list of rules for the next call to be used
                    if (!string.IsNullOrWhiteSpace(listId))
                    {
                        if (persistedListOfRules.ContainsKey(listId))
                        {
                            persistedListOfRules[listId] = rules;
                        }
                        else
                        {
                            persistedListOfRules.Add(listId, rules);
                        }
                    }

                    if (rules.Count != 0)
                    {
                        jsonizedParameter = ScriptSerializer.Serialize(rules.ToArray());
                    }
                }

                // always run on UI thread, otherwise it might blow up
                Browser.InvokeIfNecessary(new MethodInvoker(() =>
                {
                    Browser.ExecuteCallback(callback, new object[] { jsonizedParameter });
                }));
            });
        }
        #endregion

        #region [ Applications with Rules ]

        public string GetAndPersistApplicationsWithRules(string listId, bool async, object filter, string callbackName)
        {
            // get all programs groupted by the classification
            var programs = new ApplicationRules().GetGroupedApplicationRules()
                .OrderBy(x => x.Classification)
                .ThenByDescending(x => x.FileExists)
                .ThenBy(x=> x.ProductName)
                .ToList();

            if (programs.Count != 0)
            {
                // save out list of programs for the next call to be used
                if (!string.IsNullOrWhiteSpace(listId))
                {
                    if (persistedListOfPrograms.ContainsKey(listId))
                    {
                        persistedListOfPrograms[listId] = programs;
                    }
                    else
                    {
                        persistedListOfPrograms.Add(listId, programs);
                    }
                }

                var computedWasheQuery = ScriptSerializer.Serialize(programs.ToArray());

                if (!async)
                {
                    return computedWasheQuery;
                }

                this.Browser.ExecuteScript(callbackName, computedWasheQuery);
            }

            // no rules defined
            return string.Empty;
        }
        #endregion

        public bool DeleteRulesOfProgram(string listId, string programGuid)
        {
            // A malformed programGuid makes the Guid constructor throw FormatException, which is
            // not caught here. The program is looked up in the snapshot stored by
            // GetAndPersistApplicationsWithRules, and each of its rules is deleted through the
            // SDK; an unknown listId or Guid returns false. The stored snapshot itself is left
            // unchanged.
            Guid searchGuid = new Guid(programGuid);

            if (persistedListOfPrograms.ContainsKey(listId))
            {
                FwProgram program = persistedListOfPrograms[listId].FirstOrDefault(x => x.InternalGuid == searchGuid);

                if (program != null)
                {
                    IFirewallSdk sdk = SdkFactory.GetFirewallSdk();

                    foreach (FwRule rule in program.Rules)
                    {
                        sdk.DeleteRule(rule);
                    }

                    RefreshRulesView();

                    // telemetry
                    Telemetry tm = new Telemetry();
                    tm.SendEventToMixpanel(Telemetry.SendMode.OnlyTrueTelemetryServer,Telemetry.EventId.DeleteRule);
                    UpdateFeedbackState();
                    return true;
                }
            }

            return false;
        }

        public string AddNewRule(string serRuleEntity)
        {
            try
            {
                // Returns an empty string on success and also when the JSON deserializes to null;
                // on failure the exception message goes back to the page as text. RefreshCache
                // runs after AddRule and before the views are told to reload.
                FwRule rule = ScriptSerializer.Deserialize<FwRule>(serRuleEntity);
                if (rule != null)
                {
                    var sdk = SdkFactory.GetFirewallSdk();
                    sdk.AddRule(rule);
                    sdk.RefreshCache();

                    RefreshRulesView();

                    if (rule.Classification == RuleClassification.Application)
                    {
                        // refresh the program view, so the user will see it immediatly
                        RefreshProgramView();
                    }

                    // telemetry
                    Telemetry tm = new Telemetry();
                    tm.SendEventToMixpanel(Telemetry.SendMode.OnlyTrueTelemetryServer,Telemetry.EventId.AddRulePage);
                    UpdateFeedbackState();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ex.Message;
            }

            return string.Empty;
        }

        public string AllowProgram(string serProgSetting)
        {
            try
            {
                // A blank Path returns an empty string without adding anything; a blank Name
                // defaults to the file name without extension, e.g. "C:\Tools\app.exe" gives
                // "app". Success returns the string form of Profiles; any exception is logged and
                // gives an empty string.
                var programData = ScriptSerializer.Deserialize<FwAllowProgram>(serProgSetting);

                if (!string.IsNullOrWhiteSpace(programData.Path))
                {
                    // set default name if needed to be filename without extension
                    if (string.IsNullOrWhiteSpace(programData.Name))
                    {
                        programData.Name = System.IO.Path.GetFileNameWithoutExtension(programData.Path);
                    }

                    var sdk = SdkFactory.GetFirewallSdk();
                    sdk.AddProgramException(programData.Name, programData.Path, programData.Profiles);
                    RefreshRulesView();

                    // telemetry
                    Telemetry tm = new Telemetry();
                    tm.SendEventToMixpanel(Telemetry.SendMode.OnlyTrueTelemetryServer,Telemetry.EventId.ProgrammException);
                    UpdateFeedbackState();
                    return programData.Profiles.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return string.Empty;
        }
        
        public int RemoveRule(string listId, string rule)
        {
            try
            {
                // Deletes the stored rule matching the page copy's Guid. It returns 0 on success
                // and also when the listId or Guid is unknown, and 1 only on an exception. No
                // telemetry or feedback update runs, only Application rules refresh the program
                // view, and the stored snapshot still holds the deleted rule.
                FwRule fwrule = ScriptSerializer.Deserialize<FwRule>(rule);

                if (!string.IsNullOrWhiteSpace(listId) && persistedListOfRules.ContainsKey(listId))
                {
                    FwRule searchRule = persistedListOfRules[listId].FirstOrDefault(x => x.Guid == fwrule.Guid);

                    if (searchRule != null)
                    {
                        var sdk = SdkFactory.GetFirewallSdk();
                        sdk.DeleteRule(searchRule);

                        if (searchRule.Classification == RuleClassification.Application)
                        {
                            // refresh the program view, so the user will see it immediatly
                            RefreshProgramView();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return 1;
            }

            return 0;
        }

        public bool ModifyRuleState(string listId, string rule, bool enable)
        {
            try
            {
                // Enabled is set on the stored rule object itself before ChangeRule, so the
                // snapshot under listId reflects the new state for later calls. Returns true only
                // when a matching rule was found and changed; false for an unknown listId or Guid
                // and for any exception.
                FwRule fwrule = ScriptSerializer.Deserialize<FwRule>(rule);

                if (!string.IsNullOrWhiteSpace(listId) && persistedListOfRules.ContainsKey(listId))
                {
                    FwRule searchRule = persistedListOfRules[listId].FirstOrDefault(x => x.Guid == fwrule.Guid);

                    if (searchRule != null)
                    {
                        IFirewallSdk sdk = SdkFactory.GetFirewallSdk();
                        searchRule.Enabled = enable;

                        sdk.ChangeRule(searchRule);

                        if (searchRule.Classification == RuleClassification.Application)
                        {
                            // refresh the program view, so the user will see it immediatly
                            RefreshProgramView();
                        }

                        // telemetry
                        Telemetry tm = new Telemetry();
                        tm.SendEventToMixpanel(Telemetry.SendMode.OnlyTrueTelemetryServer,Telemetry.EventId.ModifyrulestateDenyOrAllow);
                        UpdateFeedbackState();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }

            return false;
        }

        #region [ NotificationManager ]
        public bool IsNotificationTask5157Enabled()
        {
            // Reports whether NotificationManager finds the scheduled task with id "5157"
            // installed.
            return new NotificationManager.ScheduledTasks().IsTaskInstalled("5157");
        }

        public bool ToggleNotificationsTask5157(bool enable)
        {
            // Returns whether the task ends in the requested state: enabling is true when already
            // installed or when the install succeeds, disabling when already absent or when the
            // removal succeeds. Short-circuiting skips the install or remove call when nothing
            // needs to change.
            var task = new NotificationManager.ScheduledTasks();

            if (enable)
            {
                return task.IsTaskInstalled("5157") || task.InstallTask("5157");
            }

            return !task.IsTaskInstalled("5157") || task.RemoveTask("5157");
        }
        #endregion

        #region [ Language API Access ]
        public string ChangeLanguageSetting(string newLng)
        {
            // Thin pass-throughs to the LanguageController, which shares this class's serializer;
            // pageid defaults to "global" for the shared string table.
            return Lng.ChangeLanguageSetting(newLng);
        }

        public string GetListOfSupportedLanguages()
        {
            return Lng.GetListOfSupportedLanguages();
        }

        /// <summary>
        /// get default string table 
        /// </summary>
        /// <returns></returns>
        public string GetDefaultStringTable(string pageid = "global")
        {
            return Lng.GetDefaultStringTable(pageid);
        }

        public string GetStringTable(string lng, string pageid = "global")
        {
            return Lng.GetStringTable(lng, pageid);
        }
        #endregion
    }
}
