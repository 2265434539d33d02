namespace Dalrotia.OE.UiCore
{
    using System;
    using System.Collections.Generic;

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    /// <summary>
    /// The protocol handler parses global (AOE-) commands.
    /// </summary>
    public class AoeUriHandler : IAoeUriHandler
    {
        private readonly IAoeProtocolHandler aoeProtocolHandler;
        private readonly IAoeProtocolParser aoeProtocolParser;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Initializes a new instance of the <see cref="AoeUriHandler" /> class.
        /// </summary>
        /// <param name="aoeProtocolHandler">The AOE protocol handler, that executes AOE commands.</param>
        /// <param name="aoeProtocolParser">The AOE protocol parser, which will be used to parse Uris.</param>
        public AoeUriHandler(IAoeProtocolHandler aoeProtocolHandler, IAoeProtocolParser aoeProtocolParser)
        {
            this.aoeProtocolHandler = aoeProtocolHandler;
            this.aoeProtocolParser = aoeProtocolParser;
        }

        /// <summary>
        /// Handles the specified AOE URI.
        /// </summary>
        /// <param name="uri">The AOE URI.</param>
        public void Handle(Uri uri)
        {
            // no target window, since this is a global command:
            this.Handle(uri, null);
        }

        /// <summary>
        /// Handles the specified URI.
        /// </summary>
        /// <param name="uri">AOE URI.</param>
        /// <param name="targetWindow">target window (can be null).</param>
        public void Handle(Uri uri, ILauncherWindow targetWindow)
        {
            // Only parse errors are caught here. Anything thrown while executing the command
            // reaches the caller.
            try
            {
                AoeCommand aoeCommand;
                IDictionary<string, string> parameters;
                this.aoeProtocolParser.Parse(uri, out aoeCommand, out parameters);
                // The outcome passed to the callback is discarded, so callers of Handle get no
                // result.
                this.aoeProtocolHandler.ExecuteCommand(aoeCommand, parameters, targetWindow, (result) => {});
            }
            catch (AoeCommandParseException ex)
            {
                // The log entry names the URI that could not be parsed.
                this.logger.Value.Error(ex, "Unable to handle Uri {0} as a AOE protocol.", uri);
            }
        }
    }
}
