/*
 * Runs the named-pipe server for one host service and tracks whether it is started. Start stores
 * the pipe settings, hooks a connection-lost handler once, and starts the pipe. Stop shuts the
 * pipe down. All start-state changes happen under _startLock. When the connection drops, the flag
 * is cleared, and only the "SpeedupHostConnectionService" pipe is started again with the stored
 * values. Each connecting client is checked before it is accepted, and the time the check took is
 * logged.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class HostCommunicationService : HostPipeServiceBase, IHostCommunicationService
    {
        private readonly object _startLock = new object();
        /// <summary>
        /// True between a successful Start and the next Stop or dropped connection. While it is
        /// set, another Start fails.
        /// </summary>
        private bool _started;
        private bool _connectionLostHooked;

        public DefaultResponse Start(CommunicationStartArgs args)
        {
            lock (_startLock)
            {
                if (_started || string.IsNullOrWhiteSpace(args.PipeName))
                    return new DefaultResponse { Response = EResponse.EFailure };

                // These are stored before the pipe starts because the connection-lost handler
                // reuses them for the restart.
                PipeName = args.PipeName;
                ParentObject = args.ParentObject;
                ParentType = args.ParentType;

                // The handler is added once, on the first successful Start, so only one handler
                // runs when the connection drops.
                if (!_connectionLostHooked)
                {
                    _connectionLostHooked = true;
                    ConnectionLost += (sender, eventArgs) =>
                    {
                        // Lock is re-entrant on the same thread, so the nested Start below can
                        // take it again.
                        lock (_startLock)
                        {
                            _started = false;

                            // Per-client pipes that HostConnectionService names "type-pid" contain
                            // a hyphen and never match this name, so they stay stopped after a
                            // drop.
                            if ("SpeedupHostConnectionService".Equals(PipeName))
                                Start(new CommunicationStartArgs { PipeName = PipeName, ParentType = ParentType, ParentObject = ParentObject });
                        }
                    };
                }

                (this as IHostPipeService).Start();
                // This is set only after the pipe start returns, so an exception there leaves the
                // service marked as stopped.
                _started = true;
            }

            return new DefaultResponse { Response = EResponse.ESuccess };
        }

        public bool Stop()
        {
            lock (_startLock)
            {
                if (!_started)
                    return false;

                (this as IHostPipeService).Stop();
                _started = false;
            }

            return true;
        }

        protected override bool ClientIsAllowedToConnect(NamedPipeServerStream serverStream)
        {
            var sw = new Stopwatch();

            try
            {
                sw.Start();

                // The second argument is true only for the connection service pipe.
                return NamedPipeHelper.IsDalrotiaSignedClient(serverStream, PipeName.Equals("SpeedupHostConnectionService"));
            }
            finally
            {
                // It runs in finally, so the duration is logged whether the check passes, fails or
                // throws.
                Log.Verbose(LogModule.LogModuleHostService,
                    $"Connecting client check on {PipeName} duration: {sw.ElapsedMilliseconds} mseconds");
            }
        }
    }
}
