/*
 * Carries one startup entry. ScheduledStartup compares State with OldState to choose between
 * adding and removing, uses Type to skip services and group by user, and splits Location into an
 * executable and its arguments.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Win32.TaskScheduler;

namespace Dalrotia.SystemSpeedup.Core.Host.Library {

    public class StartupItem
    {
        public StartupState State { get; set; }
        public StartupState OldState { get; set; }
        public string Name { get; set; }
        public EntryType Type { get; set; }
        public bool Wow64 { get; set; }
        public string TypeStr { get; set; }
        public string Location { get; set; }
        public bool Managed { get; set; }
        public string User { get; set; }

        public override string ToString()
        {
            string s = "";
            s = String.Format("Name: {0}, Type: {1}, State: {2}, User: {3}, Location: {4}", Name, Type, State, User, Location);
            return s;
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy, so setting a property on the copy leaves the
        /// original unchanged.
        /// </summary>
        public StartupItem Clone()
        {
            return (StartupItem) this.MemberwiseClone();
        }
    }
}
