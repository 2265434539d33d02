/*
 * Asks the service host to start the tray executable. Trigger builds a SYSTRAY.START request
 * holding this executable's path, a session id and the argument string, and sends it over a plain
 * named pipe with PlainNamedPipeMessageRequestHandler. It reports success only when the reply's
 * command is SYSTRAY.START.SUCCESS.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Permissions;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;
using Message = Dalrotia.OE.WinCore.Interface.Message;

namespace Dalrotia.OE.Systray
{
    public class SystrayStartTrigger
    {
        private static readonly WinCore.Lazy<ILogger> Logger = new
            WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public bool Trigger(IEnumerable<string> commandLineArguments)
        {
            PlainNamedPipeMessageRequestHandler plainNamedPipeMessageRequestHandler = new PlainNamedPipeMessageRequestHandler();

            string response;
            try
            {
                response = plainNamedPipeMessageRequestHandler.Request(
                    "Dalrotia.ExternalCommunicationTaskPipe",
                    CreateRestartMessage(commandLineArguments));
            }
            catch (System.IO.IOException ex)
            {
                // Only an IOException is logged and turned into false; any other exception passes
                // to the caller.
                Logger.Value.Debug(string.Format("Failed to send Systray Start Message to ServiceHost. Error: {0}", ex));
                return false;
            }

            return MessageSerializer.DeSerializeCommand(response) == "SYSTRAY.START.SUCCESS";
        }

        [SecurityPermission(SecurityAction.Demand, ControlThread = true)]
        private string CreateRestartMessage(IEnumerable<string> commandLineArguments)
        {
            Process currentLauncherProcess = Process.GetCurrentProcess();
            int sessionId = currentLauncherProcess.SessionId;
            // A process running in session 0 sends the id from SessionUtils.GetActiveSessionId
            // instead of its own session id.
            if (sessionId == 0)
            {
                sessionId = (int)SessionUtils.GetActiveSessionId();
            }

            return MessageSerializer.SerializeMessage(Message.CreateRequest("SYSTRAY.START",
                new SystrayStartMessageData
                {
                    Path = currentLauncherProcess.MainModule.FileName,
                    CommandLineParameters = CreateCommandLineParameters(commandLineArguments),
                    SessionId = sessionId
                }));
        }

        /// <summary>
        /// Joins the arguments with single spaces after /connectToHost is applied through
        /// AddIfNotExists; in Program that flag makes the started process build the UI instead of
        /// acting as a launcher.
        /// </summary>
        private string CreateCommandLineParameters(IEnumerable<string> commandLineArguments)
        {
            List<string> result = commandLineArguments.ToList();
            result.AddIfNotExists("/connectToHost");

            return string.Join(" ", result);
        }
    }
}
