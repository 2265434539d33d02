/*
 * Drives the data shredder model through a client container whose host pipe is replaced by
 * HostPipe. HostPipe answers the first Shred with InProgress and refuses every later one. It keeps
 * answering GetStatus with InProgress until the test sets Shredded. The test starts, cancels and
 * restarts a freespace shred before the host finishes, then counts the Done events and the
 * switches to the result page.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Services.Interface.Response;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.UI.Tests
{
    /// <summary>Shredder pages' model (140) over 127's proxy, whose pipe answers as the host's partition shredder does.</summary>
    public class DataShredderModelTests
    {
        private readonly UnityContainer _c = new UnityContainer();
        private readonly HostPipe _pipe = new HostPipe();

        public DataShredderModelTests()
        {
            // Registers the client services module as a named singleton IModule and initializes
            // it, so its service proxies are in the container.
            _c.RegisterType(typeof(IModule), typeof(Core.Client.Services.Module), typeof(Core.Client.Services.Module).FullName, new ContainerControlledLifetimeManager());
            _c.Resolve<IModule>(typeof(Core.Client.Services.Module).FullName).Initialize();
            // Registered after Initialize, so this instance replaces any communication service the
            // module registered, and every proxy request goes to HostPipe.
            _c.RegisterInstance<IClientCommunicationService>(_pipe);
        }

        [Fact] // data shredder: a shred cancelled and started again before the host ends the first run finishes once (one Done, one result page)
        public void Shred_started_again_after_a_cancel_finishes_once()
        {
            // Singleton, so this instance is the one any later resolve would return.
            _c.RegisterType<DataShredderModel>(new ContainerControlledLifetimeManager());
            var model = _c.Resolve<DataShredderModel>();
            var pages = new Pages();
            model.MainViewModel = pages;
            var done = 0;
            // Done may be raised on another thread, hence the interlocked count.
            model.Done += () => Interlocked.Increment(ref done);

            model.StartShredding(new List<string> { @"C:\" }, ShredderMethods.Basic_Random_1_Pass, ShreddingFeature.freespace, "C");
            model.CancelShredding();
            // The host still runs the first shred, so this request is answered NotSupported.
            model.StartShredding(new List<string> { @"C:\", @"D:\" }, ShredderMethods.Basic_Random_1_Pass, ShreddingFeature.freespace, "C, D");
            _pipe.Shredded.Set(); // the host ends the first (cancelled) run

            // Waits up to 10 s for the first Done, then 500 ms more so a second Done or result
            // page would have time to appear.
            Assert.True(SpinWait.SpinUntil(() => done > 0, 10000));
            Thread.Sleep(500);
            Assert.Equal(1, done);
            Assert.Equal(1, pages.Results);
        }

        private class Pages : IFeatureMainViewModel
        {
            public int Results;
            /// <summary>
            /// Counts only switches to the Result page; other pages are ignored.
            /// </summary>
            public void SetActivePage(DataShredderPage page) { if (page == DataShredderPage.Result) Interlocked.Increment(ref Results); }
        }

        /// <summary>Answers the shredder's requests by method name: one run at a time, running until Shredded is set.</summary>
        private class HostPipe : IClientCommunicationService
        {
            /// <summary>
            /// Manual-reset, so once it is set every later GetStatus sees the run as finished.
            /// </summary>
            public readonly ManualResetEventSlim Shredded = new ManualResetEventSlim();
            /// <summary>
            /// 0 while no run exists, 1 from the first Shred on; nothing resets it, so only one run
            /// is ever accepted.
            /// </summary>
            private int _running;
            public DefaultResponse Connect(string hostServicePipeName) => new DefaultResponse { Response = EResponse.Success };
            public DefaultResponse Disconnect() => new DefaultResponse { Response = EResponse.Success };
            public bool IsConnected() => true;

            public T SendRequest<T>(Type type, string registrationName, MethodBase method, DefaultArgs arguments) where T : DefaultResponse, new()
            {
                // Default answer for every method not handled below: a new T with its fields at
                // their defaults.
                object answer = new T();
                switch (method.Name)
                {
                    case "Shred": // the host refuses a shred while its run goes on (a cancelled one too)
                        ((DefaultResponse)answer).Response = Interlocked.Exchange(ref _running, 1) == 0 ? EResponse.InProgress : EResponse.NotSupported;
                        break;
                    // Applies only when the proxy expects a PartitionShredderResponse; other
                    // GetStatus calls get the default answer.
                    case "GetStatus" when answer is PartitionShredderResponse:
                        // Blocks up to 50 ms for Shredded; until it is set, the answer stays
                        // InProgress.
                        var done = Shredded.Wait(50);
                        answer = new PartitionShredderResponse
                        {
                            Response = done ? EResponse.Ok : EResponse.InProgress,
                            ProgressArgs = new PartitionShredderProgressEventArgs(),
                            FinishedArgs = new PartitionShredderFinishedEventArgs
                            {
                                ProcessedPartitions = new List<string> { @"C:\", @"D:\" }, ErrorPartitions = new List<FailedEntry>(), RemainingPartitions = new List<string>()
                            }
                        };
                        break;
                }
                return (T)answer;
            }
        }
    }
}
