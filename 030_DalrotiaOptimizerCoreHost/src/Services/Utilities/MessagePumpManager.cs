/*
 * Runs a native defragmentation script with a dedicated thread that owns the native context and a
 * message window. The constructor starts that thread and waits while it calls MydInit, creates the
 * MessageHandler, attaches it and captures a synchronization context. The thread then starts the
 * script on a task and enters a Windows Forms message loop so the window keeps receiving messages.
 * When the script ends, the task detaches the handlers, reports completion, tears down under
 * Context.Lock, ends the loop and runs the release callbacks. Context.Value is static, so all
 * instances share that handle.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    public class MessagePumpManager : IDisposable
    {
        // Message pump thread object
        private readonly Thread _messagePump;

        // Signals the constructor once the message pump thread is running
        private readonly AutoResetEvent _messagePumpRunning = new AutoResetEvent(false);

        // Exception raised while initialising the pump thread, handed back to the constructor
        private Exception _initException;

        // Posts work onto the message pump thread's loop
        private WindowsFormsSynchronizationContext _pumpContext;
        
        private string _volume;
        private string _script;
        private int _dbgLevel;
        private Task _scriptTask;
        private Action _finishedHandler;
        private Action _releasedHandler;
        private OnProgressHandler _progressHandler;
        private OnNextStageHandler _nextStageHandler;
        private MessageHandler _messageHandler = null;
        private Action _relaseDllWnd = null;

        public MessagePumpManager(string volume, string script, int dbgLevel, OnProgressHandler progressHandler,
            OnNextStageHandler nextStageHandler, Action finishedHandler, Action releasedHandler, Action relaseDllWnd)
        {
            _volume = volume;
            _script = script;
            _dbgLevel = dbgLevel;

            _progressHandler = progressHandler;

            _nextStageHandler = nextStageHandler;

            _finishedHandler = finishedHandler;

            _releasedHandler = releasedHandler;

            _relaseDllWnd = relaseDllWnd;

            // The constructor blocks until the window is attached, so the native context is ready
            // once it returns. If init throws, the exception is raised here.
            _messagePump = new Thread(RunMessagePump) { Name = "ManualMessagePump" };

            _messagePump.Start();

            // The pump thread signals this after setup or from its catch block, so the wait ends
            // in both cases.
            _messagePumpRunning.WaitOne();

            if (_initException != null)
            {
                // Rethrows the init failure on the caller's thread and keeps its original stack
                // trace.
                ExceptionDispatchInfo.Capture(_initException).Throw();
            }
        }

        private void RunMessagePump()
        {
            try
            {
                // Create window in this thread
                Context.Value = MyDefragNative.MydInit();
                this._messageHandler = new MessageHandler();
                this._messageHandler.OnProgress += this._progressHandler;
                this._messageHandler.OnNextStage += this._nextStageHandler;
                MyDefragNative.MydAttachWindow(Context.Value, (UInt32)(int)this._messageHandler.Handle);
                // Created on the pump thread, so work posted to it later runs inside this thread's
                // message loop.
                this._pumpContext = new WindowsFormsSynchronizationContext();

                Log.Spam(LogModule.DefragDll, "Message Pump Thread Started");
                // Signalled before the script task starts, so the constructor can return while the
                // script begins.
                _messagePumpRunning.Set();

                // The native call blocks for the whole script, so it runs on a task while this
                // thread stays free to pump messages.
                this._scriptTask = Task.Factory.StartNew(() =>
                    {
                        Log.Spam(LogModule.DefragDll, "Message Pump STARTED --- TID:" + Thread.CurrentThread.ManagedThreadId + "--- ");

                        try
                        {
                            Log.Spam(LogModule.DefragDll, "Message Pump running defrag script: " + this._script);

                            // With the defaults from DefragDll.Start this builds "defrag.dll -d 0
                            // -v C: -r AnalyzeDisk.sdf".
                            MyDefragNative.MydRunCommandline(Context.Value,
                                "defrag.dll -d " + _dbgLevel + " -v " + this._volume + " -r " + this._script);
                            
                            Log.Spam(LogModule.DefragDll, "Message Pump defrag script finished");
                        }
                        catch (Exception e)
                        {
                            // Script failures are only logged; the cleanup below still runs.
                            Log.Error(LogModule.DefragDll, "Message Pump defrag RunCommandline exception: " + e.Message);
                        }

                        this._messageHandler.OnProgress -= this._progressHandler;
                        this._messageHandler.OnNextStage -= this._nextStageHandler;

                        if (this._finishedHandler != null)
                        {
                            this._finishedHandler();
                        }

                        // Runs under the same lock as GetStatistics, so statistics are not read
                        // while the handler is cleared and the native context is cleaned up.
                        Context.Lock(()
                            =>
                        {
                            this._messageHandler = null;
                            // ExitThread has to run on the pump thread to end its Application.Run,
                            // so it is posted there rather than called directly.
                            this._pumpContext.Post(_ => Application.ExitThread(), null);

                            MyDefragNative.MydCleanup(Context.Value);
                            Context.Value = IntPtr.Zero;
                        });

                        Log.Spam(LogModule.DefragDll, "Message Pump Thread Releasing DLL Wnd");
                        if (this._relaseDllWnd != null)
                        {
                            // DefragDll passes its Stop here, which disposes this manager and
                            // marks the wrapper idle.
                            this._relaseDllWnd();
                        }

                        Log.Spam(LogModule.DefragDll, "Message Pump Thread Releasing handler");
                        if (this._releasedHandler != null)
                        {
                            this._releasedHandler();
                        }
                    });
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DefragDll, "Defrag Init exception: " + e.Message);
                _initException = e;
                _messagePumpRunning.Set();
                return;
            }

            // Runs with no main form until the posted ExitThread ends it.
            Application.Run();
        }

        /// <summary>
        /// Returns an empty string once the handler has been cleared at the end of a run.
        /// </summary>
        public string GetStatistics(DefragStatistics stat)
        {
            var result = "";
            Context.Lock(()
                =>
                {
                    if (this._messageHandler != null)
                    {
                        result = this._messageHandler.GetStatistics(stat);
                    }
                }
                );

            return result;
        }

        /// <summary>
        /// Only closes the handler window and logs any error. Once a run has finished the handler
        /// is already null, so this only logs.
        /// </summary>
        public void Dispose()
        {
            Log.Spam(LogModule.DefragDll,
                " Dispose MessagePumpManager");

            try
            {
                if (this._messageHandler != null)
                {
                    Log.Spam(LogModule.DefragDll,
                        "Close Handler");
                    this._messageHandler.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DefragDll, "Defrag Dispose exception: " + e.Message);
            }
        }
    }
}
