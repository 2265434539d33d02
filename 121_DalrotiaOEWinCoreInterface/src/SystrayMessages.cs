/*
 * String ids for systray messages, plus a lazily built list that maps some of them to message
 * types. Only four of the nine ids get a descriptor: ExecuteInUserContext and its success and
 * failed replies carry typed payloads, and StopSystray uses the plain Message; the other five have
 * none.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface
{
    public static class SystrayMessages
    {
        public const string SuccessfullyLoggedIn = "SYSTRAY.SUCCESSFULLY_LOGGED_IN";
        public const string ExecuteInUserContext = "SYSTRAY.EXECUTE_IN_USER_CONTEXT";
        public const string ExecuteInUserContextSuccess = "SYSTRAY.EXECUTE_IN_USER_CONTEXT.SUCCESS";
        public const string ExecuteInUserContextFailed = "SYSTRAY.EXECUTE_IN_USER_CONTEXT.FAILED";
        public const string StartSystray = "SYSTRAY.START";
        public const string StartSystraySuccess = "SYSTRAY.START.SUCCESS";
        public const string StartSystrayFailed = "SYSTRAY.START.FAILED";
        public const string StopSystray = "SYSTRAY.STOP";
        public const string StopSystraySuccess = "SYSTRAY.STOP.SUCCESS";

        private static List<MessageDescriptor> messageDescriptors;
        /// <summary>
        /// The list is built on first read and cached in messageDescriptors, and later reads return
        /// that same mutable List, so an Add by one caller is seen by all callers.
        /// </summary>
        public static List<MessageDescriptor> MessageDescriptors =>
            messageDescriptors ?? (
            messageDescriptors = new List<MessageDescriptor>(){
                new MessageDescriptor(ExecuteInUserContext, typeof(Message<ExecuteInUserContextCommand>)),
                new MessageDescriptor(ExecuteInUserContextSuccess, typeof(Message<ExecuteInUserContextSuccessCommand>)),
                new MessageDescriptor(ExecuteInUserContextFailed, typeof(Message<ExecuteInUserContextFailedCommand>)),
                new MessageDescriptor(StopSystray, typeof(Message))
            });
    }
}
