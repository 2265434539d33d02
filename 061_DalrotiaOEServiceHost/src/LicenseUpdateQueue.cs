/*
 * Runs license updates one at a time in arrival order. The head of the queue is the running or
 * next task: enqueueing starts it only if it is still Pending. When its LicenseUpdater reports
 * completion, the finish event is forwarded, the head is removed and the next task is started. All
 * queue access and task starts happen under a lock on the queue itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(ILicenseUpdateQueue))]
    public class LicenseUpdateQueue : ILicenseUpdateQueue
    {
        private readonly IDesktopApplications desktopApplications;
        private readonly IApplicationInstallerFactory applicationInstallerFactory;
        private readonly ICustomLicenseUpdateHelperFactory customLicenseUpdateHelperFactory;
        private readonly Queue<LicenseUpdateTask> taskQueue = new Queue<LicenseUpdateTask>();

        [ImportingConstructor]
        public LicenseUpdateQueue(IDesktopApplications desktopApplications, IApplicationInstallerFactory applicationInstallerFactory, ICustomLicenseUpdateHelperFactory customLicenseUpdateHelperFactory)
        {
            this.desktopApplications = desktopApplications;
            this.applicationInstallerFactory = applicationInstallerFactory;
            this.customLicenseUpdateHelperFactory = customLicenseUpdateHelperFactory;
        }

        public event EventHandler<LicenseUpdateFinishedEventArgs> LicenseUpdateFinished;

        public void EnqueueLicenseUpdate(LicenseUpdateTask licenseUpdateTask)
        {
            lock (taskQueue)
            {
                taskQueue.Enqueue(licenseUpdateTask);
                CheckQueue();
            }
        }

        private void OnLicenseUpdateFinished(object sender, LicenseUpdateFinishedEventArgs eventArgs)
        {
            // Listeners are notified before the queue lock is taken and before the finished task
            // is dequeued.
            LicenseUpdateFinished.SafeInvoke(this, eventArgs);

            lock (taskQueue)
            {
                var currentTask = sender as LicenseUpdater;
                var firstTask = taskQueue.FirstOrDefault();

                // Only a completion from the updater of the current head removes it; any other
                // sender leaves the queue unchanged.
                if (currentTask == null || firstTask != currentTask.LicenseUpdateTask)
                {
                    return;
                }

                taskQueue.Dequeue();
                CheckQueue();
            }
        }

        private bool HasTask()
        {
            return taskQueue.Any();
        }

        private void CheckQueue()
        {
            if (IsFirstTaskPending())
            {
                StartNextUpdateTask();
            }
        }

        private bool IsFirstTaskPending()
        {
            // An empty queue or a head whose Status is not Pending starts nothing.
            if (HasTask() && taskQueue.ElementAt(0).Status == LicenseUpdateState.Pending)
            {
                return true;
            }

            return false;
        }

        private void StartNextUpdateTask()
        {
            var firstTask = taskQueue.ElementAt(0);

            // A fresh updater is created per task and started while the caller still holds the
            // queue lock.
            var updater = new LicenseUpdater(desktopApplications, applicationInstallerFactory, customLicenseUpdateHelperFactory, firstTask);
            updater.LicenseUpdateFinished += OnLicenseUpdateFinished;
            updater.StartLicenseUpdate();
        }
    }
}
