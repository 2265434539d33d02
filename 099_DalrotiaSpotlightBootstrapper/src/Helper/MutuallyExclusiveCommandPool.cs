using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    /// <summary>
    /// Groups all RelayCommands in a mutually exclusive block.
    /// If any command starts execution - all other commands are locked.
    /// Commands unlock only after ReleaseMutuallyExclusiveLock is called.
    /// </summary>
    public class MutuallyExclusiveCommandPool
    {
        public ICommand CreateCommand(Action execute)
        {
            var command = new ExclusiveCommand(_context, execute);
            _commands.Add(command);
            return command;
        }

        public void ReleaseMutuallyExclusiveLock()
        {
            _context.Release();
            // RelayCommand raises CanExecuteChanged only when asked, so each command of the pool
            // tells its bound controls to re-query.
            _commands.ForEach(command => command.RaiseCanExecuteChanged());
        }

        private readonly ExclusiveContext _context = new ExclusiveContext();
        private readonly List<ExclusiveCommand> _commands = new List<ExclusiveCommand>();

        private class ExclusiveContext
        {
            public bool IsCaptured => _isCaptured != 0;

            public void Release()
            {
                // A plain write is enough to release, because the field is volatile and only the
                // holder resets it.
                _isCaptured = 0;
            }

            public bool TryCapture()
            {
                // Atomic 0 to 1 transition: of two commands fired at once, only one gets true.
                return Interlocked.CompareExchange(ref _isCaptured, 1, 0) == 0;
            }

            private volatile int _isCaptured;
        }

        private class ExclusiveCommand : RelayCommand
        {
            public ExclusiveCommand(ExclusiveContext context, Action execute)
                : base(execute)
            {
                _context = context;
            }

            public override bool CanExecute(object parameter)
            {
                // The UI only re-queries this when CanExecuteChanged is raised, so releasing the
                // lock also asks the UI to re-query bound controls.
                return !_context.IsCaptured && base.CanExecute(parameter);
            }

            public override void Execute(object parameter)
            {
                if (!base.CanExecute(parameter) || !_context.TryCapture())
                {
                    return;
                }

                base.Execute(parameter);
            }

            private readonly ExclusiveContext _context;
        }
    }
}
