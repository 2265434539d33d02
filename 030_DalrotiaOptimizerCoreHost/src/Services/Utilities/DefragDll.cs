/*
 * Wraps the native defragmenter behind events and a static MessagePumpManager. Each event keeps
 * its delegate in a private field updated by a compare-and-swap loop. Start copies the current
 * handlers into a new manager, so handlers added after Start do not reach that run. The manager
 * lives in a static field, so every instance shares the busy state. Stop is passed in as the
 * callback the manager runs after its cleanup, and it clears that field.
 */
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    using System;

    public class DefragDll : IDefragDll, IDisposable
    {
        private OnProgressHandler onProgressHandler;

        public event OnProgressHandler OnProgress
        {
            add
            {
                OnProgressHandler proForm, proOld;
                do
                {
                    // Combine builds a new delegate from the value just read; CompareExchange
                    // stores it only if the field still holds that value, and otherwise the loop
                    // retries, so concurrent subscribers are not lost. The other three events
                    // follow the same pattern.
                    proOld = this.onProgressHandler;
                    proForm = (OnProgressHandler)Delegate.Combine(proOld, value);
                }
                while (Interlocked.CompareExchange(ref this.onProgressHandler, proForm, proOld) != proOld);
            }

            remove
            {
                OnProgressHandler proForm, proOld;
                do
                {
                    proOld = this.onProgressHandler;
                    proForm = (OnProgressHandler)Delegate.Remove(proOld, value);
                }
                while (Interlocked.CompareExchange(ref this.onProgressHandler, proForm, proOld) != proOld);
            }
        }

        private OnNextStageHandler onNextStageHandler;

        public event OnNextStageHandler OnNextStage
        {
            add
            {
                OnNextStageHandler nextForm, nextOld;
                do
                {
                    nextOld = this.onNextStageHandler;
                    nextForm = (OnNextStageHandler)Delegate.Combine(nextOld, value);
                }
                while (Interlocked.CompareExchange(ref this.onNextStageHandler, nextForm, nextOld) != nextOld);
            }

            remove
            {
                OnNextStageHandler nextForm, nextOld;
                do
                {
                    nextOld = this.onNextStageHandler;
                    nextForm = (OnNextStageHandler)Delegate.Remove(nextOld, value);
                }
                while (Interlocked.CompareExchange(ref this.onNextStageHandler, nextForm, nextOld) != nextOld);
            }
        }

        private Action onFinishedHandler;

        public event Action OnFinished
        {
            add
            {
                Action fnForm, fnOld;
                do
                {
                    fnOld = this.onFinishedHandler;
                    fnForm = (Action)Delegate.Combine(fnOld, value);
                }
                while (Interlocked.CompareExchange(ref this.onFinishedHandler, fnForm, fnOld) != fnOld);
            }

            remove
            {
                Action fnForm, fnOld;
                do
                {
                    fnOld = this.onFinishedHandler;
                    fnForm = (Action)Delegate.Remove(fnOld, value);
                }
                while (Interlocked.CompareExchange(ref this.onFinishedHandler, fnForm, fnOld) != fnOld);
            }
        }


        private Action onReleasedHandler;

        public event Action OnReleased
        {
            add
            {
                Action rlForm, rlOld;
                do
                {
                    rlOld = this.onReleasedHandler;
                    rlForm = (Action)Delegate.Combine(rlOld, value);
                }
                while (Interlocked.CompareExchange(ref this.onReleasedHandler, rlForm, rlOld) != rlOld);
            }

            remove
            {
                Action fnForm, fnOld;
                do
                {
                    fnOld = this.onReleasedHandler;
                    fnForm = (Action)Delegate.Remove(fnOld, value);
                }
                while (Interlocked.CompareExchange(ref this.onReleasedHandler, fnForm, fnOld) != fnOld);
            }
        }

        /// <summary>
        /// Null while idle; non-null from a successful Start until Stop.
        /// </summary>
        private static MessagePumpManager _wnd;

        public bool IsBusy()
        {
            return (_wnd != null);
        }

        public string GetStatistics(DefragStatistics stat)
        {
            if (_wnd != null)
            {
                return _wnd.GetStatistics(stat);
            }

            // Empty string while idle.
            return "";
        }

        /// <summary>
        /// Returns false and changes nothing while a run is active. If the manager's constructor
        /// throws, the exception propagates and _wnd stays null.
        /// </summary>
        public bool Start(string volume = "C:", DefragScripts.ScriptNames script = DefragScripts.ScriptNames.AnalyzeDisk,
            int dbgLevel = 0)
        {
            if (!this.IsBusy())
            {
                // The constructor blocks until the pump thread has set up the native context and
                // window.
                _wnd = new MessagePumpManager(volume, DefragScripts.GetSriptName(script), dbgLevel,
                    this.onProgressHandler, this.onNextStageHandler, this.onFinishedHandler, this.onReleasedHandler, this.Stop);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Disposes the manager and clears the busy reference; does nothing when already idle.
        /// </summary>
        public void Stop()
        {
            Log.Spam(LogModule.DefragDll,
                "Stop dll");
            if (_wnd != null)
            {
                _wnd.Dispose();

                _wnd = null;
            }
        }

        public void Dispose()
        {
            Log.Spam(LogModule.DefragDll,
                "Dispose dll");

            // Disposing only stops the current run.
            this.Stop();
        }
    }
}
