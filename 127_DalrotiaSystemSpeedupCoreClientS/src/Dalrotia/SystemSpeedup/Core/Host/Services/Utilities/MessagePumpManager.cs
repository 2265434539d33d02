/*
 * Runs a native defrag script on a dedicated thread that owns a hidden window and its message
 * loop. The constructor starts that thread and blocks until native init either succeeds or fails,
 * and rethrows any failure. On success the pump thread stores the native context in the shared
 * Context.Value, creates a MessageHandler window and attaches it to the native library, then
 * starts a task that runs the script while the thread itself enters Application.Run. Native
 * notifications arrive at that window's WndProc and become progress and stage events. When the
 * script returns, the task unhooks events, reports completion, tears down the window, the loop and
 * the native context under Context.Lock, and then runs the release callbacks.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class MessagePumpManager : IDisposable
    {
        /// <summary>
        /// The thread that runs init and then the message loop; the window it creates is served
        /// only by its loop.
        /// </summary>
        private readonly Thread _messagePump = null;

        /// <summary>
        /// Set exactly once by the pump thread, after init succeeds or fails, and it releases the
        /// waiting constructor.
        /// </summary>
        private AutoResetEvent _messagePumpRunning = new AutoResetEvent(false);

        private string _volume;

        private string _script;

        private int _dbgLevel;

        private Task _scriptTask;

        /// <summary>
        /// Written on the pump thread before the event is set, and read by the constructor only
        /// after WaitOne returns.
        /// </summary>
        private Exception _initError;

        private Action _finishedHandler;

        private Action _releasedHandler;

        private OnProgressHandler _progressHandler;

        private OnNextStageHandler _nextStageHandler;

        private MessageHandler _messageHandler;

        private Action _relaseDllWnd;

        /// <summary>
        /// Returns only after init has finished, so a successfully built instance already has a
        /// live native context and an attached window.
        /// </summary>
        public MessagePumpManager(string volume, string script, int dbgLevel, OnProgressHandler progressHandler, OnNextStageHandler nextStageHandler, Action finishedHandler, Action releasedHandler, Action relaseDllWnd)
        {
           _volume = volume;
            _script = script;
            _dbgLevel =dbgLevel;
            _progressHandler = progressHandler;
            _nextStageHandler = nextStageHandler;
            _finishedHandler = finishedHandler;
            _releasedHandler = releasedHandler;
            _relaseDllWnd = relaseDllWnd;

            _messagePump = new Thread(RunMessagePump) { Name = "ManualMessagePump" };
            _messagePump.Start();
            // If init returns zero or throws, the error is rethrown here on the caller's thread.
            _messagePumpRunning.WaitOne();
            if (_initError != null)
            {
                throw _initError;
            }
        }

        private void RunMessagePump()
        {
           
            Log.Spam(LogModule.Defrag, "Message Pump run");

            try
            {
                  // Context.Value is the native context that every other native call here reads,
                  // and a zero value means there is none.
                  Context.Value = MyDefragNative.MydInit();

                 if (!Context.Value.Equals(IntPtr.Zero))
                 {

                     Log.Spam(LogModule.Defrag, "Message Pump Myd initialized");

                     _messageHandler = new MessageHandler()
                     {
                     };
                     _messageHandler.OnProgress += _progressHandler;
                     _messageHandler.OnNextStage += _nextStageHandler;


                     Log.Spam(LogModule.Defrag, "Message Pump Handle created");
 

                     // The native library is given this window's handle, so its notifications
                     // arrive at MessageHandler.WndProc on this thread.
                     MyDefragNative.MydAttachWindow(Context.Value, (uint)(int)_messageHandler.Handle);

                     Log.Spam(LogModule.Defrag, "Message Pump Window attached");

                   
                     Log.Spam(LogModule.Defrag, "Message Pump Thread Started");
                     // Releases the constructor before the script starts; messages sent to the
                     // window wait in the queue until Application.Run below starts dispatching
                     // them.
                     _messagePumpRunning.Set();

                     // Created on the pump thread, so Post later runs delegates on that thread,
                     // which is why ExitThread stops the right loop.
                     var pumpSync = new WindowsFormsSynchronizationContext();

                     _scriptTask =
                         Task.Factory.StartNew(() =>
                             {
                                 Log.Spam(LogModule.Defrag,
                                     "Message Pump STARTED --- TID:" + Thread.CurrentThread.ManagedThreadId +
                                     "--- ");

                                try
                                 {
                                     Log.Spam(LogModule.Defrag,
                                         "Message Pump running defrag script: " + _script);
                                     // Blocks this task until the script ends; for example
                                     // dbgLevel 2, volume "C:" and script "DefragDisk.sdf" give
                                     // "defrag.dll -d 2 -v C: -r DefragDisk.sdf".
                                     MyDefragNative.MydRunCommandline(Context.Value,
                                         "defrag.dll -d " + _dbgLevel.ToString() + " -v " + _volume + " -r " + _script);
                                     Log.Spam(LogModule.Defrag,
                                         "Message Pump defrag script finished");
                                         
                                 }
                                 catch (Exception exception)
                                 {
                                     // The failure is only logged, so the cleanup and all
                                     // callbacks below still run after a failed script.
                                     Log.Error(LogModule.Defrag,
                                         "Message Pump defrag RunCommandline exception: " +
                                         exception.Message);
                                 }

                                 // Unhooked before the finished callback, so no progress or stage
                                 // event can follow completion.
                                 _messageHandler.OnProgress -= _progressHandler;
                                 _messageHandler.OnNextStage -= _nextStageHandler;

                                 if (_finishedHandler != null)
                                 {
                                     _finishedHandler();
                                 }

                                 // Held so that GetStatistics and other locked native calls never
                                 // see a half-released handler or context.
                                 Context.Lock(() =>
                                 {

                                     _messageHandler = null;

                                     // Posted to the pump thread, so ExitThread ends that thread's
                                     // message loop.
                                     pumpSync.Post(_ => Application.ExitThread(), null);
                                     MyDefragNative.MydCleanup(Context.Value);
                                     // Zeroed so that later calls see that no native context is
                                     // left.
                                     Context.Value = IntPtr.Zero;
                                 });
                                 Log.Spam(LogModule.Defrag, "Message Pump Thread Releasing DLL Wnd");
                                 if (_relaseDllWnd != null)
                                 {
                                     _relaseDllWnd();
                                 }
                                 Log.Spam(LogModule.Defrag, "Message Pump Thread Releasing handler");
                                 if (_releasedHandler != null)
                                 {
                                     _releasedHandler();
                                 }

                             });

                 }
                 else
                 {
                     Log.Error(LogModule.Defrag, "Message Pump Myd is NULL");
                     _initError = new InvalidOperationException("Message Pump Myd is NULL");
                     _messagePumpRunning.Set();
                     return;
                 }
             }
            catch (Exception e)
            {
                Log.Error(LogModule.Defrag, "Defrag Init exception: " + e.Message);
                // The error is handed to the constructor, which rethrows it on the caller's thread.
                _initError = e;
                _messagePumpRunning.Set();
                return;
            }
            // Blocks and dispatches window messages until the posted ExitThread ends the loop; it
            // is reached only on the success path.
            Application.Run(); //Starts a standard application message loop on the current thread
        }



        /// <summary>
        /// Returns an empty string when no handler exists, both before a successful init and after
        /// cleanup has cleared it.
        /// </summary>
        public string GetStatistics(DefragStatistics stat)
        {
            string result = "";
            Context.Lock(() =>
            {
                if (_messageHandler != null) 
                {
                    result = _messageHandler.GetStatistics(stat);
                }
                
            });
            return result;
        }

        /// <summary>
        /// Does not wait for the thread or the task; Close only schedules MydStop, and the teardown
        /// runs in the script task once the script call returns.
        /// </summary>
        public void Dispose()
        {
            Log.Spam(LogModule.Defrag, " Dispose MessagePumpManager");

            try
            {
                    if (_messageHandler != null)
                    {
                        Log.Spam(LogModule.Defrag, "Close Handler");
                        _messageHandler.Close();
                    }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Defrag, "Defrag Dispose exception: " + e.Message);
            }
        }

    }



    /// <summary>
    /// A hidden native window whose procedure turns the native library's messages into events and
    /// native calls.
    /// </summary>
    internal class MessageHandler : NativeWindow
    {
        [DllImport("user32.dll", EntryPoint="SendMessage", CharSet = CharSet.Unicode)]
        protected static extern int SendMessage(IntPtr hWnd, int Msg, DefragStatistics wParam, int lParam = 0);

        public event OnProgressHandler OnProgress;
        public event OnNextStageHandler OnNextStage;

        /// <summary>
        /// One 4096-character buffer is reused for every statistic query, and its capacity is
        /// passed as the size limit.
        /// </summary>
        StringBuilder _currentStatisticValue = new StringBuilder(4096);
        Regex _digitsOnly = new Regex("[^\\d]");

        public MessageHandler()
        {
            // A default CreateParams makes a plain window owned by the constructing thread, which
            // here is the pump thread.
            CreateHandle(new CreateParams());
        }

        public void Close()
        {
            Log.Spam(LogModule.Defrag, " send close ");
            // Runs MydStop on another task, so the caller does not block waiting for Context.Lock.
            Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory.Start(string.Empty, () =>
            {
                Context.Lock(() =>
                {
                    MyDefragNative.MydStop(Context.Value, 0);
                });
            }, null);
        }

        ~MessageHandler()
        {
            Log.Spam(LogModule.Defrag, "---" + Thread.CurrentThread.ManagedThreadId + "--- " + "DESTROYED");
        }

        public string GetStatistics(DefragStatistics stat)
        {
            Log.Spam(LogModule.Defrag, "GetStatistics ---" + Thread.CurrentThread.ManagedThreadId + "--- ");
            string result = string.Empty;
            Context.Lock(() =>
            {
                // The enum member's name is wrapped in "!" to form the native item key, so each
                // statistic is looked up by its declared name.
                var name = typeof(DefragStatistics).GetEnumName(stat);

                    try
                    {
               
                        _currentStatisticValue.Clear();
                        string statname = "!" + name + "!";

                        try
                        {
                            // If this throws, the buffer stays cleared and the result is an empty
                            // string.
                            MyDefragNative.MydGetItemStatistics(Context.Value, statname, _currentStatisticValue, (uint) _currentStatisticValue.Capacity);
                        }
						catch (Exception e)
						{
                            Log.Error(LogModule.Defrag, "Defrag ReplaceMacros exception: " + e.Message);
						}

                        Log.Spam(LogModule.Defrag, name + ":" + "\t " + _currentStatisticValue.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.Spam(LogModule.Defrag, name + ": ------- " + ex.Message);
                    }
                    result = _currentStatisticValue.ToString();
            });
            // The value was copied from the shared buffer while the lock was still held.
            return result;
        }

        /// <summary>
        /// Returns true when the message was recognised; WM_CLOSE and WM_DESTROY return false at
        /// once without asking the native library.
        /// </summary>
        protected bool HandleDefragMessage(Message msg)
        {
            if (msg.Msg == (int)WindowsMessage.WM_CLOSE ||
                msg.Msg == (int)WindowsMessage.WM_DESTROY)
                return false;

            // Translates the window message id into a DefragMessage code, and any code not listed
            // below returns false.
            int res = MyDefragNative.MydMessage((uint)msg.Msg);

            switch (res)
            {
                case (int)DefragMessage.SHOWMESSAGE:
                    Log.Spam(LogModule.Defrag, " JKD_SHOWMESSAGE       -> " + Marshal.PtrToStringAuto(msg.LParam));
                    // The lParam string belongs to the native library, so it is read first and
                    // then given back through MydFree; it must not be touched after this.
                    MyDefragNative.MydFree(msg.LParam);
                    return true;

                case (int)DefragMessage.SHOWMESSAGEBOX:
                    Log.Spam(LogModule.Defrag, " JKD_SHOWMESSAGEBOX       -> " + Marshal.PtrToStringAuto(msg.LParam));
                    MyDefragNative.MydFree(msg.LParam);
                    return true;

                case (int)DefragMessage.QUIT:
                    MyDefragNative.MydFree(msg.LParam);
                    return true;

                case (int)DefragMessage.REFRESHDISKMAP:
                    Log.Spam(LogModule.Defrag, " JKD_REFRESHDISKMAP    -> ");
                    return true;

                case (int)DefragMessage.OTHERINSTANCE:
                    Log.Spam(LogModule.Defrag, " JKD_OTHERINSTANCE     -> ");
                    return true;
                
                case (int)DefragMessage.WINDOWSIZE:
                    Log.Spam(LogModule.Defrag, " JKD_WINDOWSIZE        -> ");
                    return true;

                case (int)DefragMessage.ZOOMLEVEL:
                    Log.Spam(LogModule.Defrag, " JKD_ZOOMLEVEL         -> ");
                    return true;

                case (int)DefragMessage.PAUSE:
                    Log.Spam(LogModule.Defrag, " JKD_PAUSE             -> ");
                    
                    Context.Lock(() =>
                    {
                        // Calls the native pause with 0 under the lock, in reply to the library's
                        // own PAUSE notification.
                        MyDefragNative.MydPause(Context.Value, 0);
                    });
                    return true;
                case (int)DefragMessage.BATTERYPOWER:
                    Log.Spam(LogModule.Defrag, " JKD_BATTERYPOWER      -> ");
                    return true;

                case (int)DefragMessage.CHANGEMENU:
                    Log.Spam(LogModule.Defrag, " JKD_CHANGEMENU        ->");
                    return true;

                case (int)DefragMessage.UPDATEBOUNCINGBOX:
                    Log.Spam(LogModule.Defrag, " JKD_UPDATEBOUNCINGBOX ->");
                    return true;

                case (int)DefragMessage.NEXTSTAGE:
                    // For this message lParam holds a stage number, cast straight to StageType.
                    Log.Spam(LogModule.Defrag, " JKD_NEXTSTAGE -> " + ((StageType)(int)msg.LParam).ToString());
                    if (this.OnNextStage != null)
                    {
                        OnNextStage((StageType) ((int)msg.LParam));
                    }
                    return true;

                case (int)DefragMessage.PROGRESS:
                    Log.Spam(LogModule.Defrag, " JKD_PROGRESS -> " + msg.LParam.ToInt32().ToString());
                    if (this.OnProgress  != null)
                    {
                        // For this message lParam holds the progress value, passed on unchanged.
                        OnProgress(msg.LParam.ToInt32());
                    }
                    return true;

                default:
                    break;
            }

            return false;


        }

        protected override void WndProc(ref Message m)

        {
            // Unrecognised messages are only logged with their WindowsMessage name.
            if (!HandleDefragMessage(m))
            {
                Log.Spam(LogModule.Defrag,
                    "---" + Thread.CurrentThread.ManagedThreadId + "---> " + m.Msg + " " +
                    typeof (WindowsMessage).GetEnumName(m.Msg));

            }
            // Called for every message, handled or not, so default window processing still takes
            // place.
            base.WndProc(ref m);
        }
    }
}
