/*
 * Reads the System log and the Windows Update client operational log to build a list of recent
 * reboots, each flagged by whether an update installation followed it, and to tell whether a
 * downloaded update is still waiting. GetWindowsUpdateList clears the shared state, runs two
 * queries that append to one time-sorted event list, then walks that list from newest to oldest to
 * collect boot events. It also records the list index of the newest boot, which
 * IsWindowsUpdatePending relies on, so that method only gives a meaningful answer after
 * GetWindowsUpdateList has run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Text.RegularExpressions;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class WindowsUpdateBackend : HostBaseService, IWindowsUpdateBackend
    {
       
        /// <summary>
        /// Shared between calls: both queries append here and the later checks index into it, so
        /// its ascending time order matters.
        /// </summary>
        private List<WindowsEvent> _eventList = new List<WindowsEvent>();
        private List<WindowsReboot> _rebootList = new List<WindowsReboot>();

        /// <summary>
        /// Only events with these IDs are kept; every other event returned by the queries is
        /// dropped in FillEventList.
        /// </summary>
        private readonly List<int> _relevantEventIds = new List<int>
        {
            12,19,20,41,43,44
        };

        private int _maxRebootsToCheck = 1;
        /// <summary>
        /// Index in _eventList of the newest boot event; it stays 0 when no boot was found.
        /// </summary>
        private int _newestRebootListIndex;

        public List<WindowsReboot> GetWindowsUpdateList(int amountOfListEntries)
        {
            _maxRebootsToCheck = amountOfListEntries;
            _newestRebootListIndex = 0;
            _eventList?.Clear();
            _rebootList?.Clear();
            var path = "System";
            var query = "*[System[Provider[@Name='Microsoft-Windows-Kernel-Boot' or " +
                "@Name='Microsoft-Windows-Kernel-General' or " +
                "@Name='Microsoft-Windows-WindowsUpdateClient']]]";
            QueryEventLog(path, PathType.LogName, query);

            path = "Microsoft-Windows-WindowsUpdateClient/Operational";
            // The second query adds ID 41 events from the update client's own log; QueryEventLog
            // re-sorts after each call, so both sets interleave by time.
            query = "*[System/EventID=41]";
            QueryEventLog(path, PathType.LogName, query);

            FillRebootList();
            // The returned list is the same instance that the next call clears and refills.
            return _rebootList;
        }

        public bool IsWindowsUpdatePending()
        {
            // Needs at least two events before the newest boot; otherwise, including before
            // GetWindowsUpdateList has run, nothing is reported as pending.
            if (_eventList == null || _eventList?.Count == 0 || _newestRebootListIndex < 2)
            {
                return false;
            }

            // Walks back through the session before the newest boot, stopping at the previous
            // boot; a relevant download there counts as pending unless a relevant installation
            // appears at or after it anywhere later in the list, even after the newest boot.
            for (var i = _newestRebootListIndex - 1; i >= 0; i--)
            {
                if (IsBootStartedEvent(_eventList[i]))
                {
                    return false;
                }
                if (IsUpdateDownloadedEvent(_eventList[i]) && IsUpdateRelevant(_eventList[i].Description))
                {
                    for (int j = i; j < _eventList.Count; j++)
                    {
                        if (IsUpdateInstallationEvent(_eventList[j]) && IsUpdateRelevant(_eventList[j].Description))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            return false;
        }

        private void QueryEventLog(string path, PathType pathType, string query)
        {
            if (_eventList == null)
            {
                _eventList = new List<WindowsEvent>();
            }

            var eventsQuery = new EventLogQuery(path, pathType, query);
            EventLogReader logReader;
            try
            {
                // A log that cannot be opened is skipped without error, leaving events from
                // earlier queries in place.
                logReader = new EventLogReader(eventsQuery);
            }
            catch
            {
                return;
            }
            FillEventList(logReader);
            _eventList = _eventList.OrderBy(e => e.Time).ToList();
        }

        private void FillEventList(EventLogReader logReader)
        {
            var regex = new Regex("[a-zA-Z]");
            for (var eventInstance = logReader.ReadEvent(); eventInstance != null; eventInstance = logReader.ReadEvent())
            {
                if (!IsEventRelevant(eventInstance.Id))
                {
                    continue;
                }
                var windowsEvent = new WindowsEvent
                {
                    EventId = eventInstance.Id,
                    ProviderName = eventInstance.ProviderName,
                    Time = (DateTime) eventInstance.TimeCreated,
                };

                // Only Update-provider events with ID 43, 19 or 20 get a description: the first
                // property value containing an ASCII letter. All other events keep a null
                // description, which IsUpdateRelevant treats as not relevant.
                if (windowsEvent.ProviderName.Contains("Update") && (windowsEvent.EventId == 43 || 
                    windowsEvent.EventId == 19 || windowsEvent.EventId == 20))
                {
                    foreach (var _property in eventInstance.Properties)
                    {
                        var value = _property.Value.ToString();
                        if (regex.IsMatch(value))
                        {
                            windowsEvent.Description = value;
                            break;
                        }
                    }
                }
                _eventList.Add(windowsEvent);
            }
        }

        private void FillRebootList()
        {
            // Scans newest to oldest and stops once enough reboots are collected; the limit is
            // checked after each event, so with a limit of 0 or less only the newest event is
            // examined.
            for (var i = _eventList.Count - 1; i >= 0; i--)
            {
                if (IsBootStartedEvent(_eventList[i]))
                {
                    AddToRebootList(i);
                }
                if (_rebootList.Count >= _maxRebootsToCheck)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Example: for events [boot, install, boot], the newest boot (index 2) is added first with
        /// IsUpdate false and sets _newestRebootListIndex to 2; the boot at index 0 then finds the
        /// relevant install at index 1 before the next boot and gets IsUpdate true.
        /// </summary>
        private void AddToRebootList(int rebootId)
        {
            var reboot = new WindowsReboot
            {
                Time = _eventList[rebootId].Time,
                IsUpdate = false
            };
            // The first reboot added is the newest, since FillRebootList walks backwards.
            if (_rebootList.Count == 0)
            {
                _newestRebootListIndex = rebootId;
            }
            for (var i = rebootId + 1; i < _eventList.Count; i++)
            {
                if (IsUpdateInstallationEvent(_eventList[i]) && IsUpdateRelevant(_eventList[i].Description))
                {
                    reboot.IsUpdate = true;
                    reboot.UpdateEvent = _eventList[i];
                    break;
                }
                if (IsBootStartedEvent(_eventList[i]))
                {
                    break;
                }
            }
            _rebootList.Add(reboot);
        }

        private bool IsUpdateDownloadedEvent(WindowsEvent eventToBeChecked)
        {
            return eventToBeChecked.ProviderName.Contains("Update") && (eventToBeChecked.EventId == 41 ||
                eventToBeChecked.EventId == 43);
        }

        private bool IsUpdateInstallationEvent(WindowsEvent eventToBeChecked)
        {
            return eventToBeChecked.ProviderName.Contains("Update") && (eventToBeChecked.EventId == 19 ||
                eventToBeChecked.EventId == 20);
        }

        private bool IsBootStartedEvent(WindowsEvent eventToBeChecked)
        {
            return eventToBeChecked.ProviderName.Contains("Kernel") && eventToBeChecked.EventId == 12;
        }

        private bool IsEventRelevant(int eventId)
        {
            return _relevantEventIds.Contains(eventId);
        }

        /// <summary>
        /// Used for both download and installation events, so this one filter decides which updates
        /// count for pending status and for reboot flagging.
        /// </summary>
        private bool IsUpdateRelevant(string description)
        {
            if (description == null)
            {
                return false;
            }
            return !description.StartsWith("9") && !description.Contains("Definition");
        }

    }
}
