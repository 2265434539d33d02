/*
 * Tracks at most one process per user SID under a single lock. Add replaces any earlier entry for
 * that SID and hooks the process's Exited event, which removes the entry again. Contains looks up
 * entries by process id, and IsRunningForUser looks them up by SID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IControlledProcesses))]
    public class ControlledProcesses : IControlledProcesses
    {
        private readonly IDictionary<string, IProcess> processes = new Dictionary<string, IProcess>();
        private readonly object processesLockObject = new object();
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public void Add(IProcess process, string userSid)
        {
            lock (processesLockObject)
            {
                if (processes.ContainsKey(userSid))
                {
                    processes.Remove(userSid);
                }

                // The process raises Exited only when EnableRaisingEvents is true, and the removal
                // below depends on that event.
                process.EnableRaisingEvents = true;

                // The handler removes only this exact SID and process pair. If an older process
                // was replaced and exits later, the newer entry for the same SID stays.
                process.Exited += (sender, args) => Remove(userSid, process);

                logger.Value.Debug("Adding new process {0} for user {1}", process.Id, userSid);
                processes.Add(userSid, process);
            }
        }

        private bool Remove(string userSid, IProcess process)
        {
            lock (processesLockObject)
            {
                logger.Value.Debug("Removing process {0} for user", process.Id);
                // The key-value pair overload matches both the key and the value, not just the
                // SID.
                return processes.Remove(new KeyValuePair<string, IProcess>(userSid, process));
            }
        }

        public bool Contains(int processId)
        {
            lock (processesLockObject)
            {
                return processes.Values.Any(p => p.Id == processId);
            }
        }

        public bool IsRunningForUser(string userSid)
        {
            lock (processesLockObject)
            {
                return processes.Keys.Any(u => u == userSid);
            }
        }
    }
}
