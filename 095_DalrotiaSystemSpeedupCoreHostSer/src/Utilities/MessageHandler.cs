/*
 * Receives window messages posted by the native defragmenter library and turns them into log
 * entries, native calls and events. The constructor creates a window handle, so the window
 * procedure gets these messages. WndProc hands each one to HandleDefragMessage, which maps the
 * number through MydMessage, reads and frees any string passed in LParam, and raises OnProgress or
 * OnNextStage. Calls into the library that use Context.Value go through Context.Lock, which also
 * guards the shared statistics buffer in GetStatistics. Close asks the library to stop from a
 * background task.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;
using System.Text.RegularExpressions;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    partial class MessageHandler : NativeWindow
    {
        /// <summary>
        /// Raised from WndProc, so handlers run on the thread that created this window's handle.
        /// </summary>
        public event OnProgressHandler OnProgress;

        public event OnNextStageHandler OnNextStage;

        public MessageHandler()
        {
            // Shared buffer for GetStatistics; its capacity of 4096 is also the size limit passed
            // to the native call.
            _currentStatisticValue = new StringBuilder(4096);
            // Matches each single non-digit character.
            _digitsOnly = new Regex(@"[^\d]");
            // Default CreateParams give a plain window with no UI; without a handle no messages
            // reach WndProc.
            CreateHandle(new CreateParams()); 
        }

        public void Close()
        {
            Log.Spam(LogModule.COMPONENT_HOST_SERVICE,string.Format(" send close "));

            // The stop call and its lock run on a separate task, so Close returns without waiting
            // for the library.
            TaskFactory.Start(string.Empty,() => Context.Lock(() => MyDefragNative.MydStop(Context.Value, 0)) );

        }

        ~MessageHandler()
        {
            // Only logs which thread ran the finalizer.
            Log.Spam(LogModule.COMPONENT_HOST_SERVICE, "---" + Thread.CurrentThread.ManagedThreadId + "--- DESTROYED");          
        }

        public string GetStatistics(DefragStatistics stat)
        {

            // The enum member's name becomes the macro, so a member named X is requested as "!X!".
            var statString = typeof(DefragStatistics).GetEnumName(stat);
            Log.Spam(LogModule.COMPONENT_HOST_SERVICE, "GetStatistics ---" + Thread.CurrentThread.ManagedThreadId + "--- ");
            string result = string.Empty;
            Context.Lock(()=> 
                {
                    try
                    {
                        // Clearing first means a failed native call leaves the buffer empty, and
                        // the method then returns an empty string.
                        _currentStatisticValue.Clear();
                        try
                        {
                            var varName ="!"+statString+"!";
                            // Passes the capacity, not the length, so the library knows how much
                            // it may write into the buffer.
                            MyDefragNative.MydGetItemStatistics(Context.Value, varName, _currentStatisticValue, (uint)_currentStatisticValue.Capacity);                        
                        }
                        catch (Exception defragException)
                        {
                            Log.Error(LogModule.COMPONENT_HOST_SERVICE, "Defrag ReplaceMacros exception: " + defragException.Message);
                        }
                        Log.Spam(LogModule.COMPONENT_HOST_SERVICE, statString + ":\t " + _currentStatisticValue.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.Spam(LogModule.COMPONENT_HOST_SERVICE, statString + ": ------- " + ex.Message);
                    }
                    // Read inside the lock because another caller could overwrite the shared
                    // buffer as soon as the lock is released.
                    result = _currentStatisticValue.ToString();
                });
            // The value was copied from the buffer while the lock was still held.
            return result;
        }

        protected bool HandleDefragMessage(Message msg)
        {
            // Just ignore those messages.
            if (msg.Msg == (int)MydMessages.WM_TIMER
             || msg.Msg == (int)WindowsMessage.WM_DESTROY)
            {
                // Returning false keeps these messages away from MydMessage; WndProc still logs
                // them and passes them to the base window.
                return false;
            }

            // Translates the raw message number into a DefragMessages value; numbers it does not
            // recognize fall to the default case.
            switch (MyDefragNative.MydMessage((UInt32)msg.Msg))
            {
                case (int)DefragMessages.JKD_SHOWMESSAGE:
                    Log.Spam(LogModule.COMPONENT_HOST_SERVICE, " JKD_SHOWMESSAGE       -> " + Marshal.PtrToStringAuto(msg.LParam));
                    // LParam points to a string owned by the library; it must be read before
                    // MydFree, and it is freed even when only logged.
                    MyDefragNative.MydFree(msg.LParam);
                    return true;

                case (int)DefragMessages.JKD_SHOWMESSAGEBOX:
                    Log.Spam(LogModule.COMPONENT_HOST_SERVICE, " JKD_SHOWMESSAGEBOX       -> " + Marshal.PtrToStringAuto(msg.LParam));
                    MyDefragNative.MydFree(msg.LParam);
                    return true;

                case (int)DefragMessages.JKD_COMMAND:
                    // The command string is freed without being read.
                    MyDefragNative.MydFree(msg.LParam);
                    return true;

                case (int)DefragMessages.JKD_REFRESHDISKMAP:
                    Log.Spam(LogModule.COMPONENT_HOST_SERVICE, " JKD_REFRESHDISKMAP    -> ");
                    return true;

                case (int)DefragMessages.JKD_OTHERINSTANCE:
                    Log.Spam(LogModule.COMPONENT_HOST_SERVICE, " JKD_OTHERINSTANCE     -> ");
                    return true;

                case (int)DefragMessages.JKD_WINDOWSIZE:
                    Log.Spam(LogModule.COMPONENT_HOST_SERVICE, " JKD_WINDOWSIZE        -> ");
                    return true;

                case (int)DefragMessages.JKD_ZOOMLEVEL:
                    Log.Spam(LogModule.COMPONENT_HOST_SERVICE, " JKD_ZOOMLEVEL         -> ");
                    return true;

                case (int)DefragMessages.JKD_PAUSE:
                    Log.Spam(LogModule.COMPONENT_HOST_SERVICE, " JKD_PAUSE             -> ");

                    // Pause goes through the same lock as every other call on Context.Value.
                    Context.Lock(() => MyDefragNative.MydPause(Context.Value, 0));

                    return true;

                case (int)DefragMessages.JKD_BATTERYPOWER:
                    Log.Spam(LogModule.COMPONENT_HOST_SERVICE, " JKD_BATTERYPOWER      -> ");
                    return true;

                case (int)DefragMessages.JKD_CHANGEMENU:
                    Log.Spam(LogModule.COMPONENT_HOST_SERVICE, " JKD_CHANGEMENU        ->");

                    return true;

                case (int)DefragMessages.JKD_UPDATEBOUNCINGBOX:
                    Log.Spam(LogModule.COMPONENT_HOST_SERVICE, " JKD_UPDATEBOUNCINGBOX ->");

                    return true;

                case (int)DefragMessages.JKD_NEXTSTAGE:
                    // For this message LParam holds the stage number itself rather than a pointer,
                    // so nothing is freed.
                    Log.Spam(LogModule.COMPONENT_HOST_SERVICE, " JKD_NEXTSTAGE -> " + (StageType)(Int32)msg.LParam);

                    // With no subscriber the message is still treated as handled.
                    if (OnNextStage != null)
                    {
                        OnNextStage((StageType)(Int32)msg.LParam);
                    }

                    return true;

                case (int)DefragMessages.JKD_PROGRESS:
                    // LParam carries the progress value directly.
                    Log.Spam(LogModule.COMPONENT_HOST_SERVICE, " JKD_PROGRESS -> " + msg.LParam.ToInt32());

                    if (OnProgress != null)
                    {
                        OnProgress(msg.LParam.ToInt32());
                    }
                    return true;

                default:
                    // Unknown messages return false so WndProc logs them.
                    return false;
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Handled or not, every message still reaches base.WndProc afterwards.
            if (!HandleDefragMessage(m))
            {
                // GetEnumName gives null for a number with no WindowsMessage member, which appears
                // as an empty name in the log.
                Log.Spam(LogModule.COMPONENT_HOST_SERVICE, "---" + Thread.CurrentThread.ManagedThreadId +"---> "+ m.Msg + " " + typeof(WindowsMessage).GetEnumName(m.Msg));
            }

            base.WndProc(ref m);
        }
    }
}
