namespace Dalrotia.OE.Systray
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Security;
    using System.Security.Permissions;

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// Triggers the ServiceHost to restart the systray application.
    /// </summary>
    public class SystrayRestartTrigger
    {
        /// <summary>
        /// This name must match the pipe that the service host listens on.
        /// </summary>
        private const string SystrayStartPipeName = "Dalrotia.OE.ExternalCommunicationTaskPipe";

        /// <summary>
        /// There are two "modes" to trigger the start of the systray:
        /// 1. start systray like it was started in the first instance with CommandLineArguments.
        /// 2. use own CommandLineArguments.
        /// </summary>
        public enum PassCurrentCommandLineArgumentsMode
        {
            /// <summary>
            /// The old CommandLineArguments value will be passed along the restart command.
            /// </summary>
            Pass = 0,

            // ReSharper disable UnusedMember.Global
            /// <summary>
            /// The CommandLineArguments will not be passed along the restart command.
            /// </summary>
            DoNotPass = 1,

            // ReSharper restore UnusedMember.Global
        }

        /// <summary>
        /// Trigger a systray restart command.
        /// </summary>
        /// <param name="passCurrentCommandLineArgumentsMode">It is possible to decide whether to pass the current CommandLineArguments or not.</param>
        /// <returns>Was the restart successful triggered or not.</returns>
        public bool Trigger(PassCurrentCommandLineArgumentsMode passCurrentCommandLineArgumentsMode)
        {
            var requestHandler = new PlainNamedPipeMessageRequestHandler();
            string result = requestHandler.Request(SystrayStartPipeName, this.CreateRestartMessage(passCurrentCommandLineArgumentsMode));
            string command = MessageSerializer.DeSerializeCommand(result);
            // Any other reply, including an empty or unparsable one, counts as a failure.
            return command == "SYSTRAY.START.SUCCESS";
        }

        [SecurityPermission(SecurityAction.Demand, ControlThread = true)]
        private string CreateRestartMessage(PassCurrentCommandLineArgumentsMode passCurrentCommandLineArgumentsMode)
        {
            var systrayStartMessageData = new SystrayStartMessageData
                {
                    Path = Process.GetCurrentProcess().MainModule.FileName,
                    CommandLineParameters = this.CreateCommandLineParameters(passCurrentCommandLineArgumentsMode)
                };

            var systrayCheckMessage = Message.CreateMessage("SYSTRAY.START", systrayStartMessageData);

            return MessageSerializer.SerializeMessage(systrayCheckMessage);
        }

        private string CreateCommandLineParameters(PassCurrentCommandLineArgumentsMode passCurrentCommandLineArgumentsMode)
        {
            string commandLineString = string.Empty;
            string[] commandLineArguments = Environment.GetCommandLineArgs();

            if (passCurrentCommandLineArgumentsMode == PassCurrentCommandLineArgumentsMode.Pass)
            {
                // Index 0 is the executable path, so it is skipped. Arguments are joined with
                // single spaces and without quoting, so arguments that contain spaces will not
                // survive the trip.
                for (int idx = 1; idx < commandLineArguments.Length; idx++)
                {
                    commandLineString += commandLineArguments[idx] + " ";
                }
            }

            // The switch is always appended, even in DoNotPass mode, so the started process runs
            // as the real tray instance instead of as a launcher.
            return commandLineString + "/connectToHost";
        }
    }
}
