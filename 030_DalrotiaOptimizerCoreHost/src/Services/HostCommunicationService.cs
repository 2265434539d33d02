/*
 * Runs a named-pipe host service under a start/stop flag guarded by one lock, storing the pipe
 * name and parent info in the base class before starting the pipe. A handler attached on the first
 * successful start clears the flag when the connection drops and, only for the
 * "OptimizerHostConnectionService" pipe, starts again with the same settings. Each connecting
 * client is admitted only if the signature check passes, and the time that check took is logged.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class HostCommunicationService:
        HostPipeServiceBase, IHostCommunicationService
    {

        /// <summary>
        /// Serializes Start, Stop and the connection-lost handler so changes to _started never
        /// interleave.
        /// </summary>
        private readonly object _startLock = new object();
        private bool _started;
        private bool _connectionLostHooked;
        /// <summary>
        /// Start the host communication service.
        /// </summary>
        /// <param name="args"> Uses <see cref="CommunicationStartArgs"/>.</param>
        /// <returns> Uses <see cref="DefaultResponse"/> and <see cref="EResponse"/>.</returns>
        public DefaultResponse Start(CommunicationStartArgs args)
        {
            lock (_startLock)
            {
                // A second Start while running, or a blank pipe name, fails without changing any
                // state.
                if (_started || string.IsNullOrWhiteSpace(args.PipeName))
                {
                    return new DefaultResponse { Response = EResponse.Fail };
                }

                PipeName = args.PipeName;
                ParentObject = args.ParentObject;
                ParentType = args.ParentType;

                // The handler is added once, on the first successful start, so only one handler
                // runs when the connection drops.
                if (!_connectionLostHooked)
                {
                    _connectionLostHooked = true;
                    // The handler takes the same lock, and because a C# lock can be re-entered on
                    // the same thread, the nested Start call runs inside it. Pipes with other
                    // names stay stopped until Start is called again.
                    ConnectionLost += (sender, eventArgs) =>
                    {
                        lock (_startLock)
                        {
                            _started = false;
                            if ("OptimizerHostConnectionService".Equals(PipeName))
                            {
                                Start(new CommunicationStartArgs
                                {
                                    PipeName = PipeName,
                                    ParentType = ParentType,
                                    ParentObject = ParentObject
                                });
                            }
                        }
                    };
                }
                ((IHostPipeService)this).Start();
                // Set only after the base start returns, so if that call throws the flag stays
                // false and Start can be tried again.
                _started =
                    true;
                return new DefaultResponse { Response = EResponse.Success };
            }
        }

        /// <summary>
        /// Stop the host communication service.
        /// </summary>
        /// <returns>True if the service was stopped; false if it was not running.</returns>
        public bool Stop()
        {
            lock (_startLock)
            {
                // When not started, this returns false without calling the base Stop.
                if (!_started)
                {
                    return false;
                }

                ((IHostPipeService)this).Stop();

                _started = false;
                return true;
            }
        }

        protected override bool ClientIsAllowedToConnect(NamedPipeServerStream serverStream)
        {
            var sw = new Stopwatch();

            try
            {
                sw.Start();

                // The second argument is true only for the "OptimizerHostConnectionService" pipe.
                return NamedPipeHelper.IsDalrotiaSignedClient(serverStream, PipeName.Equals("OptimizerHostConnectionService"));
            }
            finally
            {
                // The finally block logs the elapsed time whether the check returns or throws.
                Log.Verbose(LogModule.Communication,
                    $"Connecting client check on {PipeName} duration: {sw.ElapsedMilliseconds} mseconds");    
            }
            
        }
    }
}
