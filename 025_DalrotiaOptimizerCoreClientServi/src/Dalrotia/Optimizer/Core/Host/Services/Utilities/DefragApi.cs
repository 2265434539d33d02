/*
 * Runs a native defragmentation script on a volume and relays its progress and stage changes to
 * .NET events. DefragDll allows one job at a time through a static MessagePumpManager; that
 * manager starts a dedicated thread which initialises the native context, creates a hidden window
 * for the library's messages and pumps them with Application.Run. The script itself runs on a
 * separate task, which afterwards detaches handlers, fires the finish callback, cleans up the
 * native context, stops the pump and clears the static manager. Context holds the single native
 * context pointer, and Context.Lock serialises every native call that uses it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;
using Action = System.Action;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;
using Log = Dalrotia.Optimizer.Common.Tools.Log;
using LogModule = Dalrotia.Optimizer.Common.Tools.LogModule;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    public class DefragDll : IDefragDll, IDisposable
    {
        // ReSharper disable once InconsistentNaming
        #region Properties

        private static MessagePumpManager _wnd;

        public event OnProgressHandler OnProgress;
        public event OnNextStageHandler OnNextStage;
        public event Action OnFinished;

        public event Action OnReleased;

        #endregion

        public bool IsBusy()
        {
            return _wnd != null;
        }

        public string GetStatistics(DefragStatistics stat)
        {
            if (_wnd == null)
            {
                return "";
            }

            return _wnd.GetStatistics(stat);
        }


        /// <summary>
        /// Returns false without starting anything while a job is running. With the defaults, the
        /// library receives "defrag.dll -d 0 -v C: -r " followed by the AnalyzeDisk script name.
        /// </summary>
        public bool Start(string volume = "C:", DefragScripts.ScriptNames script = DefragScripts.ScriptNames.AnalyzeDisk, int dbgLevel = 0)
        {
            if (IsBusy())
            {
               return false;
            }

            // The constructor blocks until the pump thread has attached its window, and rethrows
            // any init error; in that case _wnd is left unchanged. The last lambda clears _wnd at
            // the end of the job, which makes IsBusy false again.
            _wnd = new MessagePumpManager(volume, DefragScripts.GetSriptName(script), dbgLevel, OnProgress, OnNextStage, OnFinished, OnReleased, () => _wnd = null);
            return true;
        }

        /// <summary>
        /// Leaves _wnd set until the job's last callback clears it, because the native stop runs in
        /// the background. The finish callbacks still fire later on the job's task.
        /// </summary>
        public void Stop()
        {
            Log.Spam(LogModule.DefragmenterDll,"Stop dll");

            // With no job running, Stop does nothing.
            if (_wnd!=null)
            {
               _wnd.Dispose();
            }
        }
        
        public void Dispose()
        {
            Log.Spam(LogModule.DefragmenterDll, "Dispose dll");
            Stop();
        }
    }

    /// <summary>
    /// Holds the one native context pointer for the process. Value is IntPtr.Zero before init and
    /// after cleanup.
    /// </summary>
    internal class Context
    {
        protected static object _accessLock = "";
        public static IntPtr Value = IntPtr.Zero;


        /// <summary>
        /// Runs the task while holding the shared lock. Monitor locks are reentrant, so a task may
        /// call another method that also uses Lock on the same thread, as GetStatistics does.
        /// </summary>
        public static void Lock(Action task)
        {
            lock (_accessLock)
            {
                var d = Value;
                task();
            }
        }
    }

    /// <summary>
    /// Owns one defrag job: the pump thread, the hidden message window and the task that runs the
    /// script.
    /// </summary>
    public class MessagePumpManager : IDisposable
    {
        #region "public funcs"

        public MessagePumpManager(string volume, string script, int dbgLevel, OnProgressHandler progressHandler, OnNextStageHandler nextStageHandler, Action finishedHandler, Action releasedHandler, Action relaseDllWnd)
        {
            _volume = volume;
            _script = script;
            _dbgLevel = dbgLevel;
            _progressHandler = progressHandler;
            _nextStageHandler = nextStageHandler;
            _finishedHandler = finishedHandler;
            _releasedHandler = releasedHandler;
            _relaseDllWnd = relaseDllWnd;
            // A dedicated thread is needed because Application.Run below occupies it with a
            // message loop for the whole job.
            _messagePump = new Thread(RunMessagePump) {Name = "ManualMessagePump"};
            _messagePump.Start();
            // Blocks the caller until the context and window are attached. If init throws, the
            // error is rethrown here on the caller's thread.
            _messagePumpRunning.WaitOne();
            if (_initError != null)
            {
                throw _initError;
            }
        }

        #endregion

        #region "private param"

        private readonly Thread _messagePump;
        /// <summary>
        /// Signalled once by the pump thread, either after the window is attached or after init
        /// fails.
        /// </summary>
        private readonly AutoResetEvent _messagePumpRunning = new AutoResetEvent(false);

        private string _volume;
        private string _script;
        private int _dbgLevel;
        private Task _scriptTask;
        /// <summary>
        /// Set only on the pump thread before the event is signalled, so the constructor reads it
        /// after WaitOne.
        /// </summary>
        private Exception _initError;


        private Action _finishedHandler;
        private Action _releasedHandler;
        private OnProgressHandler _progressHandler;
        private OnNextStageHandler _nextStageHandler;

        private MessageHandler _messageHandler;
        private Action _relaseDllWnd;

        #endregion

        #region "private methodes"

        void RunMessagePump()
        {
            try
            {
                // The context is stored in the static Context, so only one job can use the native
                // library at a time.
                Context.Value = MyDefragNative.MydInit();
                // The window is created on this thread, so its messages are dispatched by the loop
                // that Application.Run starts here.
                _messageHandler = new MessageHandler();
                _messageHandler.OnProgress += _progressHandler;
                _messageHandler.OnNextStage += _nextStageHandler;

                // The library receives the window handle as a 32-bit value.
                MyDefragNative.MydAttachWindow(Context.Value, (uint)_messageHandler.Handle);

                Log.Spam(LogModule.DefragmenterDll, "Message Pump Thread Started");

                // Signalled only after the window is attached, so the library can post messages to
                // it from the moment the constructor returns.
                _messagePumpRunning.Set();

                // Captured on the pump thread, so later Posts from the script task run on this
                // thread's message loop.
                var pumpSync = new WindowsFormsSynchronizationContext();

                // The native script call blocks until the script ends, so it runs on a pool task
                // and the pump thread stays free to dispatch the window messages that carry
                // progress.
                _scriptTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    //this code must not be synced   
                    Log.Spam(LogModule.DefragmenterDll,
                       "Message Pump STARTED --- TID:" + Thread.CurrentThread.ManagedThreadId + @"--- ");
                    try
                    {
                        Log.Spam(LogModule.DefragmenterDll, @"Message Pump running defrag script: " + _script);

                        // For dbgLevel 2, volume "D:" and script name s, the command line is
                        // "defrag.dll -d 2 -v D: -r s".
                        MyDefragNative.MydRunCommandline(Context.Value, @"defrag.dll -d " + _dbgLevel + " -v " + _volume + @" -r " + _script);

                        Log.Spam(LogModule.DefragmenterDll, "Message Pump defrag script finished");
                    }
                    catch (Exception e)
                    {
                        // A failed script is only logged; the teardown below still runs, so
                        // listeners get OnFinished in both cases.
                        Log.Error(LogModule.DefragmenterDll, "Message Pump defrag RunCommandline exception: " + e.Message);
                    }

                    // Detaches the caller's handlers before finish is reported.
                    _messageHandler.OnProgress -= _progressHandler;
                    _messageHandler.OnNextStage -= _nextStageHandler;

                    if (_finishedHandler != null)
                    {
                        _finishedHandler();
                    }
                    // Done under the lock so GetStatistics sees either a live handler and context
                    // or a null handler, never a context in the middle of cleanup.
                    Context.Lock(() =>
                    {
                        _messageHandler = null;
                        // Posted to the pump thread, so ExitThread ends that thread's message loop.
                        pumpSync.Post(_ => Application.ExitThread(), null);
                        MyDefragNative.MydCleanup(Context.Value);
                        Context.Value = IntPtr.Zero;
                    });
                    Log.Spam(LogModule.DefragmenterDll, "Message Pump Thread Releasing DLL Wnd");

                    // Clears DefragDll._wnd, so a new job can start from inside the released
                    // handler that follows.
                    if (_relaseDllWnd != null)
                    {
                        _relaseDllWnd();
                    }

                    Log.Spam(LogModule.DefragmenterDll, "Message Pump Thread Releasing handler");
                    if (_releasedHandler != null)
                    {
                        _releasedHandler();
                    }

                });
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DefragmenterDll, "Defrag Init exception: " + e.Message);
                // The error is handed to the constructor, which rethrows it on the caller's thread.
                _initError = e;
                _messagePumpRunning.Set();
                // Returning skips Application.Run, so the pump thread ends.
                return;
            }

            // Runs a message loop with no form until ExitThread is posted from the script task.
            Application.Run();
        }

        #endregion

        #region "public & private api"

        /// <summary>
        /// Returns an empty string once the handler has been cleared at the end of the job.
        /// MessageHandler.GetStatistics takes the same lock again, which the reentrant lock allows.
        /// </summary>
        public string GetStatistics(DefragStatistics stat)
        {
            var res = "";
            Context.Lock(() =>
            {
                if (_messageHandler != null)
                {
                    res = _messageHandler.GetStatistics(stat);
                }
            });
            return res;
        }

        #endregion

        /// <summary>
        /// Asks the native library to stop; the job then ends through the normal teardown on the
        /// script task. Exceptions here are logged and not rethrown.
        /// </summary>
        public void Dispose()
        {
            Log.Spam(LogModule.DefragmenterDll, " Dispose MessagePumpManager");
            try
            {
                if (_messageHandler != null)
                {
                    Log.Spam(LogModule.DefragmenterDll, "Close Handler");
                    _messageHandler.Close();
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DefragmenterDll, "Defrag Dispose exception: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Hidden native window that receives the library's messages on the pump thread and turns
    /// progress and stage messages into events.
    /// </summary>
    internal class MessageHandler : NativeWindow
    {
        #region Properties

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        protected static extern System.Int32 SendMessage(
            IntPtr hWnd, // handle to destination window 
            Int32 Msg, // message
            DefragStatistics wParam,
            Int32 lParam = 0 // second message parameter
            );

        public event OnProgressHandler OnProgress;
        public event OnNextStageHandler OnNextStage;

        #endregion

        /// <summary>
        /// Shared output buffer; its 4096-character capacity is the length passed to the library,
        /// and it is only used under the Context lock.
        /// </summary>
        private readonly StringBuilder _currentStatisticValue = new StringBuilder(4096);
        private readonly Regex _digitsOnly = new Regex(@"[^\d]");

        public MessageHandler()
        {
            CreateHandle(new CreateParams());
        }

        #region public funcs
        /// <summary>
        /// The stop request runs on a background task under the lock and passes a timeout of 0, so
        /// Close returns without waiting for the script to end.
        /// </summary>
        public void Close()
        {
            Log.Spam(LogModule.DefragmenterDll, " send close ");
            TaskFactory.Start("", () =>
            {
                Context.Lock(() =>
                {
                    MyDefragNative.MydStop(Context.Value, 0);
                });
            });
        }

        ~MessageHandler()
        {
            Log.Spam(LogModule.DefragmenterDll, "---" + Thread.CurrentThread.ManagedThreadId + @"--- DESTROYED");
        }

        /// <summary>
        /// Queries one statistic by its enum member name wrapped in "!", so a member named Foo is
        /// sent as "!Foo!". The library fills the shared buffer; if the native call throws, the
        /// error is logged and the cleared buffer gives an empty result.
        /// </summary>
        public string GetStatistics(DefragStatistics stat)
        {
            Log.Spam(LogModule.DefragmenterDll, "GetStatistics ---" + Thread.CurrentThread.ManagedThreadId + @"--- ");

            string result = string.Empty;
            Context.Lock(() =>
            {
                // Gives null for a value that is not a defined member, in which case the query is
                // "!!".
                var name = typeof(DefragStatistics).GetEnumName(stat);
                try
                {
                    _currentStatisticValue.Clear();
                    var input = "!" + name + "!";
                    try
                    {
                        MyDefragNative.MydGetItemStatistics(Context.Value, input, _currentStatisticValue, (uint)_currentStatisticValue.Capacity);
                        
                    }
                    catch (Exception e)
                    {
                        Log.Error(LogModule.DefragmenterDll, "Defrag ReplaceMacros exception: " + e.Message);
                    }

                    Log.Spam(LogModule.DefragmenterDll, name + @":" + "\t " + _currentStatisticValue);
                }
                catch (Exception e)
                {
                    Log.Spam(LogModule.DefragmenterDll, name + @": ------- " + e.Message);
                }
                result = _currentStatisticValue.ToString();
            });
            // The value was copied from the shared buffer while the lock was still held.
            return result;
        }

        #endregion

        // ReSharper disable once InconsistentNaming
        protected bool HandleDefragMessage(Message msg)
        {
            // Messages 16 and 0x2 go straight to default handling without being passed to the
            // library's mapping.
            if (msg.Msg == 16 || msg.Msg == 0x2)
            {
                return false;
            }

            // The library maps the raw window message to one of the JKD codes; anything it does
            // not map falls to default and returns false.
            switch (MyDefragNative.MydMessage((uint)msg.Msg))
            {
                // For text messages, LParam points to a string owned by the library, which is read
                // first and then released with MydFree.
                case MyDefragNative.JKD_SHOWMESSAGE:
                    Log.Spam(LogModule.DefragmenterDll, " JKD_SHOWMESSAGE       -> " + Marshal.PtrToStringAuto(msg.LParam));
                    MyDefragNative.MydFree(msg.LParam);
                    break;
                case MyDefragNative.JKD_SHOWMESSAGEBOX:
                    Log.Spam(LogModule.DefragmenterDll, " JKD_SHOWMESSAGEBOX       -> " + Marshal.PtrToStringAuto(msg.LParam));
                    MyDefragNative.MydFree(msg.LParam);
                    break;
                case MyDefragNative.JKD_ERRORMESSAGE:
                    // The text is released without being read.
                    MyDefragNative.MydFree(msg.LParam);
                    break;
                case MyDefragNative.JKD_REFRESHDISKMAP:
                    Log.Spam(LogModule.DefragmenterDll, " JKD_REFRESHDISKMAP    -> ");
                    break;
                case MyDefragNative.JKD_OTHERINSTANCE:
                    Log.Spam(LogModule.DefragmenterDll, " JKD_OTHERINSTANCE     -> ");
                    break;
                case MyDefragNative.JKD_WINDOWSIZE:
                    Log.Spam(LogModule.DefragmenterDll, " JKD_WINDOWSIZE        -> ");
                    break;
                case MyDefragNative.JKD_ZOOMLEVEL:
                    Log.Spam(LogModule.DefragmenterDll, " JKD_ZOOMLEVEL         -> ");
                    break;
                case MyDefragNative.JKD_PAUSE:
                    Log.Spam(LogModule.DefragmenterDll, " JKD_PAUSE             -> ");
                    // Answers a pause request by calling MydPause with a pause time of 0 under the
                    // context lock.
                    Context.Lock(() =>
                    {
                        ulong pause = 0;
                        MyDefragNative.MydPause(Context.Value, pause); //unpause
                    });
                    break;
                case MyDefragNative.JKD_BATTERYPOWER:
                    Log.Spam(LogModule.DefragmenterDll, " JKD_BATTERYPOWER      -> ");
                    break;
                case MyDefragNative.JKD_CHANGEMENU:
                    Log.Spam(LogModule.DefragmenterDll, " JKD_CHANGEMENU        ->");
                    break;
                case MyDefragNative.JKD_UPDATEBOUNCINGBOX:
                    Log.Spam(LogModule.DefragmenterDll, " JKD_UPDATEBOUNCINGBOX ->");
                    break;
                case MyDefragNative.JKD_NEXTSTAGE:
                    // LParam holds the stage number, cast to StageType for the log line and the
                    // event.
                    Log.Spam(LogModule.DefragmenterDll, " JKD_NEXTSTAGE -> " + (Common.Library.Defragmenter.StageType)(int)msg.LParam);
                    if (OnNextStage != null)
                    {
                        OnNextStage((Common.Library.Defragmenter.StageType)(int)msg.LParam);
                    }
                    break;
                case MyDefragNative.JKD_PROGRESS:
                    // LParam holds the progress value as an integer.
                    Log.Spam(LogModule.DefragmenterDll, " JKD_PROGRESS -> " + msg.LParam.ToInt32());
                    if (OnProgress != null)
                    {
                        OnProgress(msg.LParam.ToInt32());
                    }
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Every message, handled here or not, still goes to base.WndProc; only unhandled ones are
        /// logged, with their name looked up in WindowsMessage.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (!HandleDefragMessage(m))
            {
                Log.Spam(LogModule.DefragmenterDll, @"---" + Thread.CurrentThread.ManagedThreadId + @"---> " + m.Msg + @" " + typeof(WindowsMessage).GetEnumName(m.Msg));
            }


            base.WndProc(ref m);
        }
    }

    /// <summary>
    /// Cdecl P/Invoke entry points of the native defrag library, plus the JKD codes that MydMessage
    /// returns.
    /// </summary>
    internal class MyDefragNative
    {
        #region "defragmenter messages"

        /// <summary>
        /// Compared with the result of MydMessage, not with raw window message ids.
        /// </summary>
        public const int JKD_SHOWMESSAGE = 1;
        public const int JKD_SHOWMESSAGEBOX = 2;
        public const int JKD_ERRORMESSAGE = 3;
        public const int JKD_REFRESHDISKMAP = 4;
        public const int JKD_OTHERINSTANCE = 5;
        public const int JKD_WINDOWSIZE = 6;
        public const int JKD_ZOOMLEVEL = 7;
        public const int JKD_PAUSE = 8;
        public const int JKD_BATTERYPOWER = 9;
        public const int JKD_CHANGEMENU = 10;
        public const int JKD_UPDATEBOUNCINGBOX = 11;
        public const int JKD_NEXTSTAGE = 12;
        public const int JKD_PROGRESS = 13;


        [DllImport("Dalrotia.Optimizer.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MydInit();

        [DllImport("Dalrotia.Optimizer.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool MydRunCommandline(IntPtr contextStruct, [MarshalAs(UnmanagedType.LPTStr)] string commandLine);

        [DllImport("Dalrotia.Optimizer.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 MydPause(IntPtr ContextStruct, UInt64 pauseTime);

        [DllImport("Dalrotia.Optimizer.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 MydStop(IntPtr ContextStruct, Int32 timeout);

        [DllImport("Dalrotia.Optimizer.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void MydCleanup(IntPtr ContextStruct);

        [DllImport("Dalrotia.Optimizer.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void MydAttachWindow(IntPtr ContextStruct, UInt32 WindowHandle);

        [DllImport("Dalrotia.Optimizer.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 MydMessage(UInt32 Msg);

        [DllImport("Dalrotia.Optimizer.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 MydSetRefreshDiskMap(IntPtr ContextStruct, Int32 NewValue);

        /// <summary>
        /// Output is filled as a wide string of at most OutputLength characters.
        /// </summary>
        [DllImport("Dalrotia.Optimizer.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void MydGetItemStatistics(
            IntPtr ContextStruct,
            [MarshalAs(UnmanagedType.LPTStr)] string Input,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder Output,
            UInt32 OutputLength);

        [DllImport("Dalrotia.Optimizer.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void MydFree(IntPtr thing);

        #endregion
    }
}
