/*
 * Builds a start request that carries this process's executable path and a command-line string,
 * sends it over a named pipe and reads the reply. Trigger serializes the request through
 * CreateRestartMessage, which gets its parameters from CreateCommandLineParameters. It then
 * deserializes the response and compares it with one success command.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.ServiceModel;

using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.Systray
{
    public class SystrayRestartTrigger
    {

        public enum PassCurrentCommandLineArgumentsMode
        {
           Pass,
           DoNotPass
        }

        public bool Trigger(PassCurrentCommandLineArgumentsMode passCurrentCommandLineArgumentsMode)
        {
            var request = new PlainNamedPipeMessageRequestHandler();
            var data = request.Request("Dalrotia.ExternalCommunicationTaskPipe", CreateRestartMessage(passCurrentCommandLineArgumentsMode));

            var messageData = MessageSerializer.DeSerializeCommand(data);
            // Any other reply string yields false.
            return messageData == "SYSTRAY.START.SUCCESS";
        }

        [SecurityPermission(SecurityAction.Demand, ControlThread = true)]
        private string CreateRestartMessage(PassCurrentCommandLineArgumentsMode passCurrentCommandLineArgumentsMode)
        {
            var message = Message.CreateRequest("SYSTRAY.START", new SystrayStartMessageData()
            {
                Path = Process.GetCurrentProcess().MainModule.FileName,
                CommandLineParameters = CreateCommandLineParameters(passCurrentCommandLineArgumentsMode)
            });

            return MessageSerializer.SerializeMessage(message);
        }

        private string CreateCommandLineParameters(PassCurrentCommandLineArgumentsMode passCurrentCommandLineArgumentsMode)
        {
            string commandLine = string.Empty;
            string[] args = Environment.GetCommandLineArgs();

            switch(passCurrentCommandLineArgumentsMode)
            {
                case PassCurrentCommandLineArgumentsMode.Pass:
                    // Starts at 1 because element 0 of GetCommandLineArgs is the program name; for
                    // "app.exe -a b" this builds "-a b ".
                    for (int i = 1; i < args.Length; i++)
                    {
                        commandLine += args[i] + " ";
                    }
                    break;
                case PassCurrentCommandLineArgumentsMode.DoNotPass:
                    break;
            }

            // The flag is always appended, so DoNotPass returns just "/connectToHost", and the
            // loop's trailing space separates it from passed arguments.
            return commandLine + "/connectToHost";
        }

    }
}
