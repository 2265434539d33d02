// The host side of ISchedulerService (the internal scheduler), named by SchedulerTasks and the service (076) and
// declared nowhere; it runs the tasks on the ScheduledTasks.Scheduler.
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class SchedulerService : HostBaseService, ISchedulerService
    {
        private readonly Scheduler _scheduler = new Scheduler();
        private bool _enabled;

        /// <summary>Adds a task created in the host (SchedulerTasks).</summary>
        public void LocalAddTask(IScheduledTask task) => _scheduler.Add(task);

        public DefaultResponse Disconnect() => new DefaultResponse();

        public DefaultResponse Enable() => Result(_enabled = _scheduler.Enable());

        public DefaultResponse Disable()
        {
            _scheduler.Disable();
            _enabled = false;
            return new DefaultResponse();
        }

        public BoolResponse IsEnabled() => new BoolResponse(_enabled);

        [Microsoft.Practices.Unity.Dependency]
        public Microsoft.Practices.Unity.IUnityContainer Container { get; set; }

        /// <summary>A task a client asks for, made by ScheduledTaskFactory from its id; an id the factory makes no task for is NotSupported.</summary>
        public DefaultResponse AddTask(ScheduledTaskArgs args)
        {
            try
            {
                _scheduler.Add(ScheduledTaskFactory.Create(args, Container));
                return new DefaultResponse { Response = EResponse.Success };
            }
            catch (System.ArgumentOutOfRangeException)
            {
                return new DefaultResponse { Response = EResponse.NotSupported };
            }
        }

        public DefaultResponse StopTask(ScheduledTaskNameArgs args)
        {
            var task = _scheduler[args.Name];
            if (task == null)
                return new DefaultResponse { Response = EResponse.Failed };
            task.Stop();
            return new DefaultResponse();
        }

        public DefaultResponse RemoveTask(ScheduledTaskRemoveArgs args)
        {
            var task = _scheduler[args.Name];
            if (task == null)
                return new DefaultResponse { Response = EResponse.Failed };
            if (args.StopBeforeRemove && task.IsRunning())
                task.Stop();
            _scheduler.Remove(task);
            return new DefaultResponse();
        }

        public BoolResponse IsAnyTaskRunning() => new BoolResponse(_scheduler.AnyRunning());

        public DefaultResponse StopAllTasks()
        {
            _scheduler.StopAll();
            return new DefaultResponse();
        }

        public DefaultResponse RemoveAllTasks()
        {
            _scheduler.Disable();
            _enabled = false;
            _scheduler.RemoveAll();
            return new DefaultResponse();
        }

        /// <summary>Restarts the scheduler loop, which sets every task's next run from now (after a resume from sleep).</summary>
        public DefaultResponse Refresh()
        {
            _scheduler.Disable();
            return Result(_enabled = _scheduler.Enable());
        }

        private static DefaultResponse Result(bool ok) => new DefaultResponse { Response = ok ? EResponse.Success : EResponse.Failed };
    }
}
