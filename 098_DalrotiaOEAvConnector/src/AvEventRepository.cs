/*
 * Reads antivirus activity events from the product's SQLite event database and raises a creation
 * notification for each new one. A file watcher on the database calls OnEventDatabaseFileChanged,
 * which remembers the highest event id already seen and fetches only rows above it. ReadAll is
 * also the general query path: it turns ACP filter strings into SQL, loads each event's
 * parameters, then fills display strings through AvEventStringLoader. Every database read is
 * guarded by a machine-wide named mutex shared with other processes. Initialize supplies the paths
 * and product id, Start and Stop control the watcher, and Dispose releases the watcher and the
 * mutex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.AcpSubstitute.InstalledApplication;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using JetBrains.Annotations;

namespace Dalrotia.OE.AvConnector
{
    /// <summary>
    /// Exported through MEF as IAvEventRepository; the other two attributes register it for host
    /// 'antivirus' and path '/activities', limited by app prototype and MaxVersion.
    /// </summary>
    [Export(typeof(IAvEventRepository))]
    [SubstituteRepository(Host = "antivirus", Path = "/activities")]
    [SubstituteRegistrationCondition(AppPrototype = "antivirus", MaxVersion = "15.0.26.999999")]
    public class AvEventRepository : BaseResourceRepository<WinAvEvent>, IAvEventRepository
    {
        /// <summary>
        /// Name of the global mutex that serialises access to the event database; the Global prefix
        /// makes it visible across sessions, so every process opening this name waits on the same
        /// lock.
        /// </summary>
        public const string AvDbAccessMutex = @"Global\06C55466_2A12_4d2b_BC11-097A82DA598D";

        /// <summary>
        /// Joins each event to its Types row on both TypeId and SourceId, since a type id is only
        /// matched within its source; the aliases are the names ReadAvEvent and the filter
        /// translators use. WHERE, ORDER BY and LIMIT are appended by CreateFilteredEventsCommand.
        /// </summary>
        private const string SelectFilteredEventsQuery = @"SELECT" +
                                                         " Events.EventsId, Events.SourceId," +
                                                         " Events.TypeId AS EventTypeId, Events.Task, Events.Type, Events.Date, Events.Msg AS MessageId," +
                                                         " Types.Name AS TitleResId" +
                                                         " FROM Events INNER JOIN Types" +
                                                         " ON Events.TypeId = Types.TypeId AND Events.SourceId = Types.SourceId";

        /// <summary>
        /// Parameters for one event in SortNumber order; the event id is bound as a SQL parameter
        /// rather than concatenated into the text.
        /// </summary>
        private const string SelectParamsQuery = @"SELECT EventId, SortNumber, Value"
                                                 + " FROM Params WHERE EventId = @eventId" + " ORDER BY SortNumber;";

        /// <summary>
        /// Maps ACP filter names onto the columns and aliases of SelectFilteredEventsQuery; fixed
        /// at construction.
        /// </summary>
        private readonly List<AcpToSqlParameterTranslator> acpToSqlParameterTranslators;
        private readonly Mutex eventDbAccessMutex;
        private FileWatcher eventDatabaseFileMonitor;
        /// <summary>
        /// Highest EventsId already raised; only events above it are reported on the next file
        /// change. Stays 0 until monitoring finds an event.
        /// </summary>
        private long lastEventId;

        private bool disposed;
        // ReSharper disable once InconsistentNaming
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly EventMessageFormatter messageFormatter = new EventMessageFormatter();

        [ImportingConstructor]
        public AvEventRepository()
        {
            acpToSqlParameterTranslators = CreateDefaultAcpToSqlParameterTranslators();
            // The mutex is opened or created here, so it exists for the repository's whole life
            // and Dispose must close it.
            eventDbAccessMutex = CreateEventDbAccessMutex();
        }

        public string AvInstallPath { get; set; }
        public string AvDatabasePath { get; set; }
        /// <summary>
        /// True whenever a watcher object exists, even if its Start call failed, because
        /// StartDatabaseMonitoring keeps the watcher either way.
        /// </summary>
        public bool IsDatabaseMonitoringStarted => eventDatabaseFileMonitor != null;
        public string AvDatabaseDefaultWatchingDirectory { get; set; }
        public int AvProductId { get; set; }

        /// <summary>
        /// Public and static so the same mapping can be built elsewhere. title_id targets the
        /// TitleResId alias rather than a table column, and date is translated as DateTimeAsDouble.
        /// </summary>
        public static List<AcpToSqlParameterTranslator> CreateDefaultAcpToSqlParameterTranslators()
        {
            return new List<AcpToSqlParameterTranslator>
            {
                new AcpToSqlParameterTranslator("type_id", "Events.Type",
                    AcpToSqlParameterTranslator.SqlDataType.Number),
                new AcpToSqlParameterTranslator("event_id", "EventsId",
                    AcpToSqlParameterTranslator.SqlDataType.Number),
                new AcpToSqlParameterTranslator("module_id", "Events.SourceId",
                    AcpToSqlParameterTranslator.SqlDataType.Number),
                new AcpToSqlParameterTranslator("title_id", "TitleResId",
                    AcpToSqlParameterTranslator.SqlDataType.Number),
                new AcpToSqlParameterTranslator("date", "Date",
                    AcpToSqlParameterTranslator.SqlDataType.DateTimeAsDouble)
            };
        }

        /// <summary>
        /// Monitoring is restarted only when the database path changes; a repeat call with the same
        /// path just updates product id, install path and default directory. The restart runs even
        /// if Start was never called, after which Start does nothing because a watcher already
        /// exists.
        /// </summary>
        public void Initialize(string avDatabasePath, string defaultWatchingDirecroty, int avProductId, [NotNull] string avInstallPath)
        {
            AvProductId = avProductId;
            AvInstallPath = avInstallPath;

            AvDatabaseDefaultWatchingDirectory = defaultWatchingDirecroty;
            if (avDatabasePath != AvDatabasePath)
            {
                AvDatabasePath = avDatabasePath;
                RestartDatabaseMonitoring();
            }
        }

        public void Start()
        {
            if (!IsDatabaseMonitoringStarted)
            {
                // Monitoring needs at least one of the database path or the fallback directory;
                // with both null or empty nothing starts.
                if (!(string.IsNullOrEmpty(AvDatabasePath) && string.IsNullOrEmpty(AvDatabaseDefaultWatchingDirectory)))
                {
                    StartDatabaseMonitoring();
                }
            }
        }

        public void Stop()
        {
            if (IsDatabaseMonitoringStarted)
            {
                StopDatabaseMonitoring();
            }
        }

        public void RestartDatabaseMonitoring()
        {
            // Stop first so the old watcher is disposed before StartDatabaseMonitoring replaces
            // the field.
            StopDatabaseMonitoring();
            StartDatabaseMonitoring();
        }

        public void StopDatabaseMonitoring()
        {
            if (eventDatabaseFileMonitor != null)
            {
                eventDatabaseFileMonitor.Dispose();
                // Clearing the field is what makes IsDatabaseMonitoringStarted false again.
                eventDatabaseFileMonitor = null;
            }
        }

        public void StartDatabaseMonitoring()
        {
            // Does not dispose an existing watcher itself; callers reach it only through Start's
            // check or right after StopDatabaseMonitoring.
            eventDatabaseFileMonitor = new FileWatcher(new EventAggregator<FileSystemEventArgs>(), ListenFileEnum.All, true);

            eventDatabaseFileMonitor.FileChanged += OnEventDatabaseFileChanged;

            // Both the database path and the default directory are handed to FileWatcher, which
            // decides what is watched; the outcome is logged as WatchedPath and WatchedFilter.
            if (eventDatabaseFileMonitor.Start(AvDatabasePath, AvDatabaseDefaultWatchingDirectory))
            {
                logger.Value.Debug("Event database watcher started. Path: {0}, filter: {1}",
                    eventDatabaseFileMonitor.WatchedPath, eventDatabaseFileMonitor.WatchedFilter);
            }
            else
            {
                logger.Value.Error("Event database watcher failed to start. Possibly directories do not exist: \"{0}\", \"{1}\".",
                    AvDatabasePath, AvDatabaseDefaultWatchingDirectory);
            }

            // Seeds lastEventId with the newest existing event so events already in the database
            // when monitoring begins are not reported as new. With an empty or missing database
            // the previous value is kept.
            var lastEvent = GetLastEvent();
            if (lastEvent != null)
            {
                lastEventId = lastEvent.EventId;
            }
        }

        private void OnEventDatabaseFileChanged(object sender, EventArgs e)
        {
            // If the lock cannot be taken within the timeout the change is skipped; lastEventId is
            // untouched, so the next file change picks up the same events.
            if (!LockDbAccessMutex())
            {
                return;
            }

            List<WinAvEvent> filteredEvents;
            try
            {
                // At most 100 events per notification, newest first because the query sorts by
                // EventsId descending. ReadAll takes the same mutex again on this thread, which a
                // Mutex allows for its owner, and each acquisition is released by its own finally.
                filteredEvents = GetNewerFilteredEvents(lastEventId);
                WinAvEvent firstEvent;
                if (!filteredEvents.Any())
                {
                    // No newer rows: if the newest stored id is below lastEventId the ids have
                    // restarted. For example, lastEventId 500 with a newest id of 12 resets to 0
                    // and rereads from the beginning.
                    firstEvent = GetLastEvent();

                    if (firstEvent != null && lastEventId > firstEvent.EventId)
                    {
                        lastEventId = 0;
                        filteredEvents = GetNewerFilteredEvents(lastEventId);
                    }
                }
                else
                {
                    // Results are sorted descending, so the first element is the newest and its id
                    // becomes the new high-water mark.
                    firstEvent = filteredEvents.FirstOrDefault();
                }

                if (firstEvent != null)
                {
                    // Updated while the lock is held, so a second handler waiting on the mutex
                    // sees the new mark and does not fetch the same events.
                    lastEventId = firstEvent.EventId;
                }
            }
            finally
            {
                UnlockDbAccessMutex();
            }
            // Notifications are raised after the mutex is released, so subscribers never run while
            // other processes are blocked on the database. Each gets a fresh unique id and the
            // 'activities' resource type.
            filteredEvents.ReverseForEach(
                avEvent => OnCreated(new CreatedEventArgs<WinAvEvent>(avEvent, UniqueIdProvider.Get(), "activities")));
        }

        private bool LockDbAccessMutex()
        {
            try
            {
                // Waits at most 30 seconds; false means another holder kept the lock that long.
                return eventDbAccessMutex.WaitOne(TimeSpan.FromSeconds(30));
            }
            catch (AbandonedMutexException)
            {
                // Ignore exception here since we want to acquire the mutex anyway.
                return true;
            }
        }

        private void UnlockDbAccessMutex()
        {
            eventDbAccessMutex.ReleaseMutex();
        }

        /// <summary>
        /// Builds an ACP filter string: lastId 42 gives
        /// 'page[size]=100&amp;page[number]=1&amp;filter[event_id]&gt;42'. Read failures are
        /// swallowed by TryReadAll and yield an empty list, which the caller treats like no new
        /// events.
        /// </summary>
        private List<WinAvEvent> GetNewerFilteredEvents(long lastId)
        {
            var filter = "page[size]=100&page[number]=1&filter[event_id]>" + lastId;
            List<Resource<WinAvEvent>> resources;
            if (!TryReadAll(filter, out resources))
            {
                return new List<WinAvEvent>();
            }
            return resources.Select(o => o.Attributes).ToList();
        }

        [CanBeNull]
        internal WinAvEvent GetLastEvent()
        {
            List<Resource<WinAvEvent>> resources;
            // Page size 1 with the descending sort returns only the row with the highest EventsId.
            if (TryReadAll("page[size]=1&page[number]=1", out resources) && resources.Any())
            {
                return resources.First().Attributes;
            }
            return null;
        }

        /// <summary>
        /// Opens a new connection per call and holds the mutex for the SQL work only. A missing
        /// database file or missing tables yields an empty list rather than an error; a lock
        /// timeout throws IOException.
        /// </summary>
        public override List<Resource<WinAvEvent>> ReadAll(string filter)
        {
            var returnValue = new List<Resource<WinAvEvent>>();

            if (!LockDbAccessMutex())
            {
                throw new IOException("Could not read from database because it is locked.");
            }

            try
            {
                using (var connection = OpenDatabase())
                {
                    if (connection == null || !connection.TablesExist("Events", "Params", "Types"))
                        return returnValue;

                    using (var selectFilteredEvents = CreateFilteredEventsCommand(connection, filter))
                    {
                        using (SQLiteDataReader reader = selectFilteredEvents.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var avEvent = ReadAvEvent(reader);
                                returnValue.Add(new Resource<WinAvEvent>()
                                {
                                    Attributes = avEvent,
                                    Id = avEvent.EventId.ToString(),
                                    Type = "activities"
                                });
                            }
                        }
                    }

                    // Parameters are read on the same connection while the lock is still held, one
                    // query per event.
                    ReadParameters(connection, returnValue);
                }
            }
            finally
            {
                UnlockDbAccessMutex();
            }

            // String resolution reads resource files, not the database, so it runs after the lock
            // is released.
            UpdateStrings(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Catches every exception, including the lock timeout, and reports it only through the
        /// false result with an empty list.
        /// </summary>
        private bool TryReadAll(string filter, out List<Resource<WinAvEvent>> result)
        {
            try
            {
                result = ReadAll(filter);
                return true;
            }
            catch
            {
                result = new List<Resource<WinAvEvent>>();
                return false;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "AcpRequestParameterToSqlTranslator ensures that injection is not possible")]
        private SQLiteCommand CreateFilteredEventsCommand(SQLiteConnection connection, string filter)
        {
            // Parses the ACP filter and translates known names via acpToSqlParameterTranslators
            // into SQL fragments. An empty predicate drops its keyword too, so an empty filter
            // yields the bare query sorted by EventsId.
            var predicates =
                new AcpRequestParameterToSqlTranslator(AcpRequestParameterParser.Parse(filter),
                    acpToSqlParameterTranslators);
            var wherePredicate = predicates.WherePredicate == string.Empty
                ? string.Empty
                : " WHERE " + predicates.WherePredicate;
            var limitPredicate = predicates.LimitPredicate == string.Empty
                ? string.Empty
                : " LIMIT " + predicates.LimitPredicate;
            // ORDER BY sits between WHERE and LIMIT; the descending order is what GetLastEvent and
            // the change handler rely on for newest-first results.
            return new SQLiteCommand(
                SelectFilteredEventsQuery + wherePredicate + " ORDER BY EventsId DESC" + limitPredicate,
                connection);
        }

        [CanBeNull]
        private SQLiteConnection OpenDatabase()
        {
            // Returns null instead of connecting, because opening a SQLite connection on a missing
            // path would create a new empty database file.
            if (!File.Exists(AvDatabasePath))
            {
                return null;
            }
            var connection = ConnectToDatabase();
            connection.Open();
            return connection;
        }

        private SQLiteConnection ConnectToDatabase()
        {
            return new SQLiteConnection("Data Source=" + AvDatabasePath + ";Version=3;");
        }

        /// <summary>
        /// EventsId goes through Convert.ToInt64, which accepts any numeric boxed value; the other
        /// id columns are unboxed straight to int, so they must be read as Int32. Date goes through
        /// AvStatusConverter.UnixTimeStampToWinAvTimeStamp.
        /// </summary>
        private WinAvEvent ReadAvEvent(IDataRecord reader)
        {
            return new WinAvEvent
            {
                MessageId = (int)reader["MessageId"],
                Date = AvStatusConverter.UnixTimeStampToWinAvTimeStamp(reader["Date"]),
                EventId = Convert.ToInt64(reader["EventsId"]),
                TitleId = (int)reader["TitleResId"],
                ModuleId = (int)reader["SourceId"],
                TypeId = (int)reader["Type"],
                ServiceName = "antivirus"
            };
        }

        /// <summary>
        /// Without an install path no resource files can be located, so events keep only their
        /// numeric ids. One loader serves the whole batch, so its per-source readers are reused and
        /// disposed together.
        /// </summary>
        private void UpdateStrings(IEnumerable<Resource<WinAvEvent>> avEvents)
        {
            if (AvInstallPath == null)
            {
                return;
            }

            using (var stringLoader = new AvEventStringLoader(AvInstallPath, AvProductId))
            {
                foreach (var avEvent in avEvents)
                {
                    // The result of FillEventStrings is ignored; events whose source has no
                    // resource reader still pass through the formatter.
                    stringLoader.FillEventStrings(avEvent.Attributes);
                    messageFormatter.UpdateEventMessage(avEvent.Attributes);
                }
            }
        }

        private void ReadParameters(SQLiteConnection connection, IEnumerable<Resource<WinAvEvent>> avEvents)
        {
            foreach (var avEvent in avEvents)
            {
                avEvent.Attributes.Parameters = GetEventParams(connection, avEvent.Attributes.EventId);
            }
        }

        /// <summary>
        /// Builds a list indexed by SortNumber: rows 0 and 2 with values 'a' and 'c' give ['a', '',
        /// 'c']. A repeated SortNumber overwrites the earlier value.
        /// </summary>
        private List<string> GetEventParams(SQLiteConnection connection, long eventId)
        {
            var eventParams = new List<string>();

            using (var selectParams = new SQLiteCommand(SelectParamsQuery, connection))
            {
                selectParams.Parameters.Add(new SQLiteParameter
                {
                    ParameterName = "@eventId",
                    Value = eventId
                });

                using (var reader = selectParams.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var sortNumber = (int)reader["SortNumber"];
                        // Pad before indexing so the assignment below stays within range.
                        EnlargeParameterList(eventParams, sortNumber);
                        eventParams[sortNumber] = (string)reader["Value"];
                    }
                }
            }

            return eventParams;
        }

        /// <summary>
        /// Appends just enough empty strings to make index sortNumber valid: Count 1 and sortNumber
        /// 3 give missingPlaces 3 and Count 4. A sortNumber already in range adds nothing.
        /// </summary>
        private void EnlargeParameterList(List<string> events, int sortNumber)
        {
            var missingPlaces = sortNumber - events.Count + 1;
            if (missingPlaces > 0)
            {
                events.AddRange(Enumerable.Repeat(string.Empty, missingPlaces));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by disposed, so repeated calls do nothing. The mutex is only closed, not
        /// released, since each lock is paired with its own release in a finally block.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (eventDatabaseFileMonitor != null)
                    {
                        eventDatabaseFileMonitor.Dispose();
                    }

                    if (eventDbAccessMutex != null)
                    {
                        eventDbAccessMutex.Close();
                    }
                }

                disposed = true;
            }
        }

        private Mutex CreateEventDbAccessMutex()
        {
            bool createdNew;
            // Created unowned; whether this call created the mutex or opened an existing one is
            // not used.
            return new Mutex(false, AvDbAccessMutex, out createdNew, CreateMutexSecurityWithAccessToEveryone());
        }

        private MutexSecurity CreateMutexSecurityWithAccessToEveryone()
        {
            var mutexSecurity = new MutexSecurity();
            // Grants the world SID full control so processes running under other accounts can open
            // and wait on the same named mutex.
            mutexSecurity.SetAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl, AccessControlType.Allow));
            return mutexSecurity;
        }
    }
}
