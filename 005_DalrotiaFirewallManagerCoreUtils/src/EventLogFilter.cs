/*
 * Reads Windows event log records and turns them into EventLogObject instances, mostly from the
 * firewall log. The public Filter methods build XPath queries, either from the FilterParams
 * templates or from their own strings. Each picks a log name from FolderPath by the LogFolderType
 * value and runs the query through ExecuteQuery or a direct EventLogReader loop. Every record then
 * passes through CreateEventLogObject, which reads the EventData fields, looks up icons and user
 * names, and renders HTML. FilterGeneric narrows a time-span result further by calling private
 * Separate* helpers by name through reflection. The static DefaultEventLogTimeSpan is shared by
 * all instances and raised by several filters, while the GeneralFilter* methods lazily scan
 * classic logs through System.Diagnostics.EventLog.
 */
namespace Dalrotia.FirewallManager.Core.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.Eventing.Reader;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Web.Script.Serialization;
    using System.Xml;
    using System.Xml.Linq;
    using DataTypes.Entities;
    using Shared.Core.Utils;

    /// <summary>
    /// Instances hold no state of their own; the only state is static, so all instances share the
    /// time span, and the constructors differ only in whether they overwrite it.
    /// </summary>
    public class EventLogFilter
    {
        public EventLogFilter() {}

        /// <summary>
        /// Overwrites the shared span for every instance, and unlike the filters it can lower it:
        /// new EventLogFilter(3) after a 30-day query sets it back to 3.
        /// </summary>
        public EventLogFilter(int timeSpan)
        {
            DefaultEventLogTimeSpan = timeSpan;
        }

        /// <summary>
        /// Returns one entry per KnownEventIds value in ascending order, each paired with a
        /// localization key built from the number, so 2002 yields "ms.event.id2002". A new array is
        /// built on every call.
        /// </summary>
        public static EventLogInfo[] GetAvailableEvents()
        {
            var result = new List<EventLogInfo>();

            // everything is ordered by id
            var orderedIds = KnownEventIds.OrderBy(x => x);

            foreach (var id in orderedIds)
            {
                // id should e.g. be 2001 - the loc file has number "ms.event.id2001"
                result.Add(new EventLogInfo { Id = id, DescriptionResourceId = string.Format("ms.event.id{0}", id) });
            }

            return result.ToArray();
        }

        /// <summary>
        /// Shared span in days, used by FilterByIds(string[]) as its window; the filters raise it
        /// to the largest day count they receive and never lower it.
        /// </summary>
        public static int DefaultEventLogTimeSpan
        {
            get
            {
                return defaultEventLogTimeSpan;
            }

            set
            {
                defaultEventLogTimeSpan = value;
            }
        }

        /// <summary>
        /// Loads every record of the folder newer than daysFromNow days, then narrows it by event
        /// id, provider and level, in that order. A step is skipped when its argument is empty or
        /// None. Each step works on the previous step's output, except the event id step, which
        /// starts from the full time-span list. A non-numeric eventId makes int.Parse throw inside
        /// the reflected call, so the error surfaces wrapped in TargetInvocationException. Example:
        /// eventId "2004" and provider "X" keep only records with id 2004 whose provider name is
        /// exactly "X".
        /// </summary>
        public List<EventLogObject> FilterGeneric(LogFolderType folder = LogFolderType.Application, string eventId = "", string provider = "", int daysFromNow = 1, LogSeverityType type = LogSeverityType.None)
        {
            var resultList = new List<EventLogObject>();

            var intermediateList = FilterByTimeSpan(folder, daysFromNow);

            if (DefaultEventLogTimeSpan < daysFromNow)
            {
                DefaultEventLogTimeSpan = daysFromNow;
            }

            // resultList is still empty here, so this only adopts the time-span list when it has
            // entries; with no records the empty list is kept.
            if ((resultList.Count == 0) && (intermediateList.Count != 0))
            {
                resultList = intermediateList;
            }

            if (eventId != string.Empty)
            {
                resultList = FilterListByParam("SeparateListsByEventId", new object[] { intermediateList, eventId });
            }

            if (provider != string.Empty)
            {
                resultList = FilterListByParam("SeparateListsByProvider", new object[] { resultList, provider });
            }

            if (type != LogSeverityType.None)
            {
                resultList = FilterListByParam("SeparateListsByLevel", new object[] { resultList, type });
            }

            return resultList;
        }

        /// <summary>
        /// Asks the log for records at level 1 or 2, which Windows uses for Critical and Error,
        /// with no time limit and no program filter.
        /// </summary>
        public List<EventLogObject> FilterCritical(LogFolderType folder)
        {
            var resultList = new List<EventLogObject>();

            var filter = new EventLogQuery(FolderPath[(int)folder], PathType.LogName, FilterParams[3]);

            try
            {
                ExecuteQuery(filter, resultList, null);
            }
            catch (EventLogNotFoundException ex)
            {}

            return resultList;
        }

        /// <summary>
        /// Returns the firewall log's records whose id is in KnownEventIds, within the last
        /// daysFromNow days; a value of 0 or less drops the date limit.
        /// </summary>
        public List<EventLogObject> FilterKnownEvents(int daysFromNow)
        {
            var resultList = new List<EventLogObject>();

            var intermediateList = FilterByIds(LogFolderType.Firewall, KnownEventIds, daysFromNow, null);

            if (intermediateList.Count != 0)
            {
                resultList.AddRange(intermediateList);
            }

            return resultList;
        }

        /// <summary>
        /// Same as FilterKnownEvents but for the given ids. A null or empty array falls back to
        /// KnownEventIds inside FilterByIds, and progName keeps only records whose ApplicationPath
        /// or ModifyingApplication contains it.
        /// </summary>
        public List<EventLogObject> FilterEvents(int[] eventIds, int daysFromNow, string progName = null)
        {
            var resultList = new List<EventLogObject>();

            var intermediateList = FilterByIds(LogFolderType.Firewall, eventIds, daysFromNow, progName);

            if (intermediateList.Count != 0)
            {
                resultList.AddRange(intermediateList);
            }

            return resultList;
        }

        /// <summary>
        /// Matches the provider name exactly through the FilterParams[1] template, with no time
        /// limit; criteria goes into the quoted XPath string as is.
        /// </summary>
        public List<EventLogObject> FilterBySource(LogFolderType folder, string criteria)
        {
            var resultList = new List<EventLogObject>();
            var filterParam = string.Format(FilterParams[1], criteria);
            var filter = new EventLogQuery(FolderPath[(int)folder], PathType.LogName, filterParam);

            try
            {
                ExecuteQuery(filter, resultList, null);
            }
            catch (EventLogNotFoundException ex)
            {}

            return resultList;
        }

        /// <summary>
        /// Asks the log for every record with this event id, then trims the result in memory to the
        /// last daysFromNow days with SeparateListsByTimeSpan instead of filtering by date in the
        /// query. An empty query result skips the trim and returns an empty list.
        /// </summary>
        public List<EventLogObject> FilterById(LogFolderType folder, string criteria, int daysFromNow = 1)
        {
            if (DefaultEventLogTimeSpan < daysFromNow)
            {
                DefaultEventLogTimeSpan = daysFromNow;
            }

            var resultList = new List<EventLogObject>();
            var intermediateList = new List<EventLogObject>();
            var filterParam = string.Format(FilterParams[2], criteria);
            var filter = new EventLogQuery(FolderPath[(int)folder], PathType.LogName, filterParam);

            try
            {
                ExecuteQuery(filter, resultList, null);
            }
            catch (EventLogNotFoundException ex)
            {}

            if (resultList.Count != 0)
            {
                intermediateList.AddRange(SeparateListsByTimeSpan(resultList, daysFromNow));
            }

            return intermediateList;
        }

        public List<EventLogObject> FilterByIds(LogFolderType folder, int[] eventIds, int daysFromNow, string progName)
        {
            if (DefaultEventLogTimeSpan < daysFromNow)
            {
                DefaultEventLogTimeSpan = daysFromNow;
            }

            if ((eventIds == null) || (eventIds.Length < 1))
            {
                eventIds = KnownEventIds;
            }

            var filterIdsParam = string.Empty;
            foreach (var item in eventIds)
            {
                // Adds the separator only once something is already in the string, so the first id
                // has no leading " or ".
                if (!string.IsNullOrWhiteSpace(filterIdsParam))
                {
                    filterIdsParam += " or ";
                }

                filterIdsParam += string.Format("*[System/EventID={0}]", item);
            }

            // The parentheses keep the or-group together, so the date clause applies to every id
            // and not only the last one.
            filterIdsParam = "(" + filterIdsParam + ")";

            var daysDifference = DateTime.Now;
            daysDifference = daysDifference.AddDays(-daysFromNow);
            // Converting to UTC makes the round-trip "o" format end in Z, matching the UTC
            // SystemTime attribute the log compares against.
            var ufdDate = daysDifference.ToUniversalTime();

            // do not filter by date if no days are given
            if (daysFromNow > 0)
            {
                filterIdsParam += string.Format(" and *[System[TimeCreated[@SystemTime>='{0}']]]", ufdDate.ToString("o"));
            }

            var resultList = new List<EventLogObject>();

            var filter = new EventLogQuery(FolderPath[(int)folder], PathType.LogName, filterIdsParam);

            try
            {
                ExecuteQuery(filter, resultList, progName);
            }
            catch (EventLogNotFoundException ex)
            {}

            return resultList;
        }

        /// <summary>
        /// Filters by provider name despite the parameter name: it keeps records from the last
        /// DefaultEventLogTimeSpan days whose Source equals one of ids exactly. The cross join
        /// groups results in the order of ids and emits a record once per matching id, so a
        /// repeated id repeats its records. The log is read before ids is checked; an empty array
        /// then returns an empty list, and a null array throws at ids.Length.
        /// </summary>
        public List<EventLogObject> FilterByIds(LogFolderType folder, string[] ids)
        {
            var filteredList = new List<EventLogObject>();

            var logList = FilterByTimeSpan(folder, DefaultEventLogTimeSpan);

            if (ids.Length != 0)
            {
                // FilterByTimeSpan returns all the logs
                // Get only desired logs from previously retrieved log list
                filteredList.AddRange(ids.SelectMany((string id) => logList, (string id, EventLogObject logObject) => new { id, logObject }).Where(a => a.logObject.Source.Equals(a.id)).Select(a => a.logObject));
            }

            return filteredList;
        }

        /// <summary>
        /// Reads every record in the folder newer than the cutoff with its own reader loop,
        /// building each one with no program filter.
        /// </summary>
        public List<EventLogObject> FilterByTimeSpan(LogFolderType folder, int timeSpanFilter)
        {
            if (DefaultEventLogTimeSpan < timeSpanFilter)
            {
                DefaultEventLogTimeSpan = timeSpanFilter;
            }

            var dateFilter = DateTime.UtcNow.AddDays(-timeSpanFilter);
            // This formats UTC clock time with a literal "Z" suffix. A cutoff of 2:05:09 UTC
            // becomes "...T02:05:09.000000000Z".
            var timeSpanQueryString = string.Format("{0}-{1}-{2}T{3}:{4}:{5}.000000000Z", dateFilter.Year, dateFilter.Month.ToString("D2"), dateFilter.Day.ToString("D2"), dateFilter.Hour.ToString("D2"), dateFilter.Minute.ToString("D2"), dateFilter.Second.ToString("D2"));
            var log = FolderPath[(int)folder];

            var query = "*[System[TimeCreated[@SystemTime >= '" + timeSpanQueryString + "']]]";
            // The reader is created outside any try, so an unknown log name or a bad query throws
            // to the caller, unlike the methods that go through ExecuteQuery.
            var reader = new EventLogReader(
            new EventLogQuery(
            log, PathType.LogName, query));

            var resultList = new List<EventLogObject>();

            // item index used for aggregating web-highlighted segments
            // ordered by time.
            int itemIndex = 1;

            bool ok = true;
            // The loop ends after the read that returns null. That null is still passed to
            // CreateEventLogObject, which returns null for it, so nothing is added.
            while (ok)
            {
                var edl = reader.ReadEvent();
                if (edl == null)
                {
                    ok = false;
                }

                var logObject = CreateEventLogObject(edl, null, itemIndex);
                if (logObject != null)
                {
                    resultList.Add(logObject);
                    // The index advances only for kept objects, numbering them 1, 2, 3 in a row;
                    // ExecuteQuery instead advances it for every record read.
                    itemIndex++;
                }
            }

            return resultList;
        }

        /// <summary>
        /// Walks every entry of every classic log. The query is deferred, so the logs are read only
        /// when the result is iterated, and again on each new iteration.
        /// </summary>
        public IEnumerable<EventLogEntry> GeneralFilterBySource(string src)
        {
            return from log in EventLog.GetEventLogs()
                   from dst
                       in log.Entries.OfType<EventLogEntry>()
                   where string.Equals(dst.Source, src)
                   select dst;
        }

        /// <summary>
        /// The mask clears the two highest bits of InstanceId so it compares against a plain id: an
        /// InstanceId of 0x400003E8 becomes 0x3E8, which is 1000.
        /// </summary>
        public IEnumerable<EventLogEntry> GeneralFilterById(long id)
        {
            return from log in EventLog.GetEventLogs()
                   from dst
                       in log.Entries.OfType<EventLogEntry>()
                   where (dst.InstanceId & 0x3FFFFFFF) == id
                   select dst;
        }

        /// <summary>
        /// DateTime equality compares ticks and ignores Kind, so dt must match TimeGenerated to the
        /// tick.
        /// </summary>
        public IEnumerable<EventLogEntry> GeneralFilterByDate(DateTime dt)
        {
            return from log in EventLog.GetEventLogs()
                   from dst
                       in log.Entries.OfType<EventLogEntry>()
                   where dst.TimeGenerated == dt
                   select dst;
        }

        public IEnumerable<EventLogEntry> GeneralFilterByDateAndId(long id, DateTime dt)
        {
            return from log in EventLog.GetEventLogs()
                   from dst
                       in log.Entries.OfType<EventLogEntry>()
                   where (dst.TimeGenerated == dt) && (dst.InstanceId & 0x3FFFFFFF) == id
                   select dst;
        }

        /// <summary>
        /// All four conditions must hold; string.Equals here is ordinal and case-sensitive, so src
        /// must match the source name exactly.
        /// </summary>
        public IEnumerable<EventLogEntry> GeneralFilterByCriteria(string src, long id, DateTime dt, EventLogEntryType elet)
        {
            return from log in EventLog.GetEventLogs()
                   from dst
                       in log.Entries.OfType<EventLogEntry>()
                   where (string.Equals(dst.Source, src)) && (dst.TimeGenerated == dt) && (dst.InstanceId & 0x3FFFFFFF) == id && dst.EntryType == elet
                   select dst;
        }

        /// <summary>
        /// Same as the previous overload without the date condition.
        /// </summary>
        public IEnumerable<EventLogEntry> GeneralFilterByCriteria(string src, long id, EventLogEntryType elet)
        {
            return from log in EventLog.GetEventLogs()
                   from dst
                       in log.Entries.OfType<EventLogEntry>()
                   where (string.Equals(dst.Source, src)) && ((dst.InstanceId & 0x3FFFFFFF) == id) && dst.EntryType == elet
                   select dst;
        }

        public IEnumerable<EventLogEntry> GeneralFilterByCriteria(string src, EventLogEntryType elet)
        {
            return from log in EventLog.GetEventLogs()
                   from dst
                       in log.Entries.OfType<EventLogEntry>()
                   where (string.Equals(dst.Source, src)) && dst.EntryType == elet
                   select dst;
        }

        public IEnumerable<EventLogEntry> GeneralFilterByCriteria(string src, long id)
        {
            return from log in EventLog.GetEventLogs()
                   from dst
                       in log.Entries.OfType<EventLogEntry>()
                   where (string.Equals(dst.Source, src)) && (dst.InstanceId & 0x3FFFFFFF) == id
                   select dst;
        }

        /// <summary>
        /// Firewall event ids used by default. GetAvailableEvents sorts them, and FilterByIds falls
        /// back to this array when given none.
        /// </summary>
        public static readonly int[] KnownEventIds = new int[] { 2002, 2003, 2004, 2008, 2010, 2011, 2012, 2005, 2006 };

        /// <summary>
        /// XPath templates picked by index and filled through string.Format: entry 1 takes a
        /// provider name, entry 2 an event id, and entry 3 selects levels 1 and 2.
        /// </summary>
        private static readonly string[] FilterParams = new string[]
        {
            "*[System/TimeCreated/@ SystemTime=\"{0}\"]",
            "*[System/Provider/@Name=\"{0}\"]",
            "*[System/EventID={0}]",
            "*[System/Level=1 or System/Level=2]"
        };

        /// <summary>
        /// Log names indexed by the integer value of LogFolderType, so the enum's numbering and
        /// this order must stay in step.
        /// </summary>
        private static readonly string[] FolderPath = new string[]
        {
            "Security",
            "Microsoft-Windows-Windows Firewall With Advanced Security/Firewall",
            "Application"
        };

        /// <summary>
        /// Backing field of DefaultEventLogTimeSpan, starting at one day.
        /// </summary>
        private static int defaultEventLogTimeSpan = 1;

        /// <summary>
        /// Looks up a private static method of this class by name and calls it with args, so the
        /// strings passed by FilterGeneric must match the Separate* method names exactly. An
        /// unknown name returns an empty list. A result that is not a List&lt;EventLogObject&gt;
        /// becomes null, and an exception thrown inside the method arrives wrapped in
        /// TargetInvocationException.
        /// </summary>
        private static List<EventLogObject> FilterListByParam(string method, object[] args)
        {
            var resultList = new List<EventLogObject>();

            MethodInfo mInfo = Assembly.GetExecutingAssembly().GetType("Dalrotia.FirewallManager.Core.Utils.EventLogFilter").GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static);
            if (mInfo != null)
            {
                resultList = mInfo.Invoke(null, args) as List<EventLogObject>;
            }

            return resultList;
        }

        /// <summary>
        /// A null or empty list is returned as is. eventId is parsed once per record, and a value
        /// that isn't an integer throws FormatException.
        /// </summary>
        private static List<EventLogObject> SeparateListsByEventId(List<EventLogObject> list, string eventId)
        {
            if (list == null || list.Count == 0)
            {
                return list;
            }

            return (from logObject in list
                    where logObject.EventId == int.Parse(eventId)
                    select logObject).ToList();
        }

        /// <summary>
        /// Compares the enum value's name with the record's LevelDisplayName text exactly, so a
        /// value named Error keeps records whose level text is "Error".
        /// </summary>
        private static List<EventLogObject> SeparateListsByLevel(List<EventLogObject> list, LogSeverityType type)
        {
            if (list == null || list.Count == 0)
            {
                return list;
            }

            return (from eventLogObject in list
                    where eventLogObject.Level.Equals(type.ToString())
                    select eventLogObject).ToList();
        }

        /// <summary>
        /// The provider match is exact and case-sensitive; a null or empty list is returned
        /// unchanged.
        /// </summary>
        private static List<EventLogObject> SeparateListsByProvider(List<EventLogObject> list, string provider)
        {
            if (list == null || list.Count == 0)
            {
                return list;
            }

            return (from eventLogObject in list
                    where eventLogObject.Source.Equals(provider)
                    select eventLogObject).ToList();
        }

        /// <summary>
        /// Keeps records whose Occurrence is at or after a cutoff time days before now; the cutoff
        /// is rebuilt by parsing a formatted string.
        /// </summary>
        private static List<EventLogObject> SeparateListsByTimeSpan(List<EventLogObject> resultList, int time)
        {
            DateTime timeSpan;
            DateTime dateFilter = DateTime.UtcNow.AddDays(-time);
            // This uses the same UTC-time-with-"Z" format as FilterByTimeSpan, so both apply the
            // same cutoff. If parsing fails, the list is returned unfiltered.
            var timeSpanQueryString = string.Format("{0}-{1}-{2}T{3}:{4}:{5}.000000000Z", dateFilter.Year, dateFilter.Month.ToString("D2"), dateFilter.Day.ToString("D2"), dateFilter.Hour.ToString("D2"), dateFilter.Minute.ToString("D2"), dateFilter.Second.ToString("D2"));

            if (DateTime.TryParse(timeSpanQueryString, out timeSpan))
            {
                return (from eventLogObject in resultList
                        where eventLogObject.Occurrence >= timeSpan
                        select eventLogObject).ToList();
            }

            return resultList;
        }

        /// <summary>
        /// Turns an element into a one-key dictionary named after it. The value holds its
        /// attributes plus a "value" entry, which is child dictionaries when it has child elements
        /// and its text otherwise. Example: &lt;Data Name="Port"&gt;80&lt;/Data&gt; gives {"Data":
        /// {"Name": "Port", "value": "80"}}. A self-closing element gets no value entry, while
        /// &lt;X&gt;&lt;/X&gt; gets an empty string. Child values are a lazy sequence, and an
        /// attribute literally named value makes Add throw.
        /// </summary>
        private static Dictionary<string, object> GetXmlData(XElement xml)
        {
            var attrs = xml.Attributes().ToDictionary(d => d.Name.LocalName, d => (object)d.Value);
            if (xml.HasElements)
            {
                attrs.Add("value", xml.Elements().Select(e => GetXmlData(e)));
            }
            else if (!xml.IsEmpty)
            {
                attrs.Add("value", xml.Value);
            }

            return new Dictionary<string, object> { { xml.Name.LocalName, attrs } };
        }

        /// <summary>
        /// Collects the event's EventData/Data nodes into name-to-text pairs, matching by local
        /// name so the XML namespace doesn't matter. Only nodes with exactly one attribute count,
        /// keyed by that attribute's text: &lt;Data
        /// Name="ApplicationPath"&gt;C:\app.exe&lt;/Data&gt; adds ApplicationPath mapped to
        /// C:\app.exe. Two nodes with the same name make Add throw ArgumentException.
        /// </summary>
        private static Dictionary<string, object> GetXmlAttributesData(string xml)
        {
            var xmlResult = new Dictionary<string, object>();
            XmlDocument doc = new XmlDocument();
            // With no resolver set, external resources referenced by the XML are not fetched while
            // loading.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            XmlNodeList xmlNodes = doc.SelectNodes("/*[local-name() = 'Event']/*[local-name() = 'EventData']/*[local-name() = 'Data']");
            if (xmlNodes != null)
            {
                foreach (XmlNode xmlNode in xmlNodes)
                {
                    if (xmlNode.Attributes != null && xmlNode.Attributes.Count == 1)
                    {
                        xmlResult.Add(xmlNode.Attributes[0].InnerText, xmlNode.InnerText);
                    }
                }
            }

            return xmlResult;
        }

        /// <summary>
        /// Converts one record into a fully populated EventLogObject. It returns null when the
        /// record is null, or when a program name is given and the record belongs to another
        /// program.
        /// </summary>
        private static EventLogObject CreateEventLogObject(EventRecord edl, string programName, int itemIndex)
        {
            if (edl != null)
            {
                EventLogObject theObject = null;

                // FormatDescription runs before the try, so an exception it raises reaches the
                // caller instead of being swallowed here.
                string formatedDescription = edl.FormatDescription() ?? string.Empty;

                // An exception after the initializer is swallowed and the partly filled object is
                // still returned; one thrown inside the initializer leaves theObject null, so null
                // is returned.
                try
                {
                    theObject = new EventLogObject()
                    {
                        Guid = Misc.NewGuid(),
                        Level = edl.LevelDisplayName ?? string.Empty,
                        Occurrence = edl.TimeCreated,
                        Description = formatedDescription,
                        Message = GenerateMessage(formatedDescription),
                        SourceIpAddress = ExtractIpAddress(formatedDescription, true),
                        DestinationIpAddress = ExtractIpAddress(formatedDescription, false),
                        Source = string.IsNullOrEmpty(edl.ProviderName) ? string.Empty : edl.ProviderName,
                        TaskCategory = string.IsNullOrEmpty(edl.TaskDisplayName) ? string.Empty : edl.TaskDisplayName,
                        EventRecord = edl.RecordId,
                        EventId = edl.Id
                    };

                    Dictionary<string, object> attrsData = GetXmlAttributesData(edl.ToXml());

                    // if program name is filled then we are interested only in a subset of the logs (displaying the logs for the program)
                    // if program name is not filled then we are getting all the logs.
                    bool allApps = string.IsNullOrWhiteSpace(programName);

                    if (attrsData.ContainsKey("ApplicationPath"))
                    {
                        theObject.ApplicationPath = attrsData["ApplicationPath"].ToString();
                    }

                    if (attrsData.ContainsKey("ModifyingApplication"))
                    {
                        theObject.ModifyingApplication = attrsData["ModifyingApplication"].ToString();
                        theObject.ModifyingApplicationIconString = BinaryFileManager.GetApplicationIconString(theObject.ModifyingApplication);
                    }

                    if (!allApps)
                    {
                        // intercept only the logs related to the program
                        var applicationPath = theObject.ApplicationPath != null ? theObject.ApplicationPath.Contains(programName) : false;
                        var modifyingApplication = theObject.ModifyingApplication != null ? theObject.ModifyingApplication.Contains(programName) : false;

                        if (!applicationPath && !modifyingApplication)
                        {
                            // the application is not what we're interested in
                            // avoid adding this to the final list
                            return null;
                        }
                    }

                    if (string.IsNullOrWhiteSpace(theObject.ModifyingApplication) && !string.IsNullOrWhiteSpace(theObject.ApplicationPath))
                    {
                        theObject.ModifyingApplicationIconString = BinaryFileManager.GetApplicationIconString(theObject.ModifyingApplication);
                    }

                    // Objects still without an icon get the string looked up for "empty".
                    if (string.IsNullOrWhiteSpace(theObject.ModifyingApplicationIconString))
                    {
                        theObject.ModifyingApplicationIconString = BinaryFileManager.GetApplicationIconString("empty");
                    }

                    if (attrsData.ContainsKey("ModifyingUser"))
                    {
                        theObject.ModifyingUserSid = attrsData["ModifyingUser"].ToString();
                        theObject.ModifyingUserName = Misc.GetUserNameFromSid(theObject.ModifyingUserSid);
                    }

                    if (attrsData.ContainsKey("Profiles"))
                    {
                        // Profiles must be a decimal integer string; anything else throws
                        // FormatException, which is caught below and leaves the later fields
                        // unset.
                        theObject.Profiles = Convert.ToInt64(attrsData["Profiles"].ToString());
                    }

                    // EventData stores all collected Data pairs as one JSON object.
                    theObject.EventData = new JavaScriptSerializer().Serialize(attrsData);

                    // The title is the text before the first carriage return. Example: "Rule
                    // added\r\nName: X" gives the title "Rule added"; removing it leaves
                    // "\r\nName: X", and the trims reduce that to "Name: X". Replace removes every
                    // occurrence of the title text, not only the first.
                    string[] splitedFormatedMsg = theObject.Description.Split('\r');
                    theObject.DescriptionTitel = splitedFormatedMsg[0];
                    theObject.DescriptionContent = theObject.Description.Replace(theObject.DescriptionTitel, string.Empty).TrimStart('\r').TrimStart('\n').TrimStart('\r');
                    // HtmlFormater receives the finished object and itemIndex, so this comes after
                    // every other field is set.
                    theObject.HtmlContent = HtmlFormater.GetString(theObject, itemIndex);
                }
                catch (EventLogException ex)
                {}
                catch (Exception e)
                {}

                return theObject;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Fills only the fields taken straight from the record, plus the raw XML in XmlInfo. The
        /// derived fields are left for FormatEventLogObject, which works from Description and
        /// XmlInfo.
        /// </summary>
        private static EventLogObject CreateBasicEventLogObject(EventRecord edl, int itemIndex)
        {
            if (edl != null)
            {
                EventLogObject theObject = null;

                string formatedDescription = edl.FormatDescription() ?? string.Empty;

                try
                {
                    theObject = new EventLogObject()
                    {
                        Level = edl.LevelDisplayName ?? string.Empty,
                        Occurrence = edl.TimeCreated,
                        Description = formatedDescription,
                        Source = string.IsNullOrEmpty(edl.ProviderName) ? string.Empty : edl.ProviderName,
                        TaskCategory = string.IsNullOrEmpty(edl.TaskDisplayName) ? string.Empty : edl.TaskDisplayName,
                        EventRecord = edl.RecordId,
                        EventId = edl.Id
                    };

                    theObject.XmlInfo = edl.ToXml();
                }
                catch (EventLogException ex)
                {}
                catch (Exception e)
                {}

                return theObject;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Fills the derived fields of an object made by CreateBasicEventLogObject with the same
        /// steps CreateEventLogObject uses, minus program filtering. Exceptions stop it midway and
        /// are swallowed, so a failure leaves the remaining fields unset.
        /// </summary>
        private static void FormatEventLogObject(EventLogObject elo, int itemIndex)
        {
            if (elo != null)
            {
                try
                {
                    elo.Guid = Misc.NewGuid();

                    elo.Message = GenerateMessage(elo.Description);

                    elo.SourceIpAddress = ExtractIpAddress(elo.Description, true);

                    elo.DestinationIpAddress = ExtractIpAddress(elo.Description, false);

                    Dictionary<string, object> attrsData = GetXmlAttributesData(elo.XmlInfo);

                    if (attrsData.ContainsKey("ApplicationPath"))
                    {
                        elo.ApplicationPath = attrsData["ApplicationPath"].ToString();
                    }

                    if (attrsData.ContainsKey("ModifyingApplication"))
                    {
                        elo.ModifyingApplication = attrsData["ModifyingApplication"].ToString();
                        elo.ModifyingApplicationIconString = BinaryFileManager.GetApplicationIconString(elo.ModifyingApplication);
                    }

                    if (string.IsNullOrWhiteSpace(elo.ModifyingApplication) && !string.IsNullOrWhiteSpace(elo.ApplicationPath))
                    {
                        elo.ModifyingApplicationIconString = BinaryFileManager.GetApplicationIconString(elo.ModifyingApplication);
                    }

                    if (string.IsNullOrWhiteSpace(elo.ModifyingApplicationIconString))
                    {
                        elo.ModifyingApplicationIconString = BinaryFileManager.GetApplicationIconString("empty");
                    }

                    if (attrsData.ContainsKey("ModifyingUser"))
                    {
                        elo.ModifyingUserSid = attrsData["ModifyingUser"].ToString();
                        elo.ModifyingUserName = Misc.GetUserNameFromSid(elo.ModifyingUserSid);
                    }

                    if (attrsData.ContainsKey("Profiles"))
                    {
                        elo.Profiles = Convert.ToInt64(attrsData["Profiles"].ToString());
                    }

                    elo.EventData = new JavaScriptSerializer().Serialize(attrsData);

                    string[] splitedFormatedMsg = elo.Description.Split('\r');
                    elo.DescriptionTitel = splitedFormatedMsg[0];
                    elo.DescriptionContent = elo.Description.Replace(elo.DescriptionTitel, string.Empty).TrimStart('\r').TrimStart('\n').TrimStart('\r');
                    elo.HtmlContent = HtmlFormater.GetString(elo, itemIndex);
                }
                catch (EventLogException ex)
                {}
                catch (Exception e)
                {}
            }
        }

        /// <summary>
        /// Always returns an empty string, so every Message field is empty.
        /// </summary>
        private static string GenerateMessage(string formatDescription)
        {
            return string.Empty;
        }

        private static string ExtractIpAddress(string description, bool isSrc)
        {
            var result = string.Empty;

            try
            {
                string searchStringIp = isSrc ? "Source Address:" : "Destination Address:";

                Match ip = Regex.Match(description, searchStringIp + @"\s*(\d+\.\d+\.\d+\.\d+)");

                if (ip.Success)
                {
                    ip = Regex.Match(ip.Captures[0].ToString(), @"\s*(\d+\.\d+\.\d+\.\d+)");
                    result = ip.Captures[0].ToString().Trim();
                }
            }
            catch (Exception e)
            {
                // We fail to extract the ip addresses
            }

            return result;
        }

        /// <summary>
        /// Reads the query's records in order and adds each non-null object to the caller's list.
        /// The index goes up for every record read, so a record dropped by the program filter still
        /// uses a number. Any exception stops the loop and is swallowed, leaving the objects added
        /// so far in resultList.
        /// </summary>
        private void ExecuteQuery(EventLogQuery eventsQuery, List<EventLogObject> resultList, string programName)
        {
            try
            {
                Stopwatch timer = new Stopwatch();
                timer.Start();
                var theReader = new EventLogReader(eventsQuery);

                // item index used for aggregating web-highlighted segments
                // ordered by time
                int itemIndex = 1;

                EventRecord edl = theReader.ReadEvent();
                while (edl != null)
                {
                    EventLogObject observeObject = CreateEventLogObject(edl, programName, itemIndex++);

                    if (observeObject != null)
                    {
                        resultList.Add(observeObject);
                    }

                    edl = theReader.ReadEvent();
                }

                // The elapsed milliseconds reach the console only when the whole read finishes
                // without an exception.
                timer.Stop();
                Console.WriteLine("Time elapsed: {0}", timer.ElapsedMilliseconds);
            }
            catch (Exception e)
            {}
        }
    }
}
