/*
 * Checks that a defragmenter analysis started through the host service reaches the engine in
 * Analysis mode. The container comes from HostModuleTests; the test puts an engine that records
 * the mode into it before resolving the service. The engine finishes inside Start, so the test
 * only waits for the status to leave Busy and then reads the recorded mode.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.Tests
{
    public class DefragModeTests : HostModuleTests
    {
        [Fact] // defragmenter: an analysis (the mode the analysis page and the status call Analysis) runs the engine's analysis script
        public void Defragmenter_analysis_runs_the_analysis_script()
        {
            var engine = new RecordingEngine();
            // The engine is registered before the service is resolved, so the service is built
            // with this instance.
            _container.RegisterInstance<IDefragDll>(engine);
            var defragmenter = _container.Resolve<IDefragmenterServiceHost>();
            // Drive C is asked for in Analysis mode.
            var drives = new List<DefragmenterDrive> { new DefragmenterDrive { Drive = 'C', Mode = DefragmenterMode.Analysis } };

            Assert.Equal(EResponse.Success, defragmenter.Start(new StartDefragmenterArgs { Requester = DefragRequester.DiskDefragmenter, Drives = drives }).Response);
            // The status is polled for up to 10 seconds until it is no longer Busy.
            Assert.True(SpinWait.SpinUntil(() => defragmenter.GetStatus().Response != EResponse.Busy, 10000));
            // The recorded mode is turned into the script name that the engine would run for it.
            Assert.Equal("AnalyzeDisk.sdf", DefragScripts.GetSriptName(engine.Mode));
        }

        /// <summary>The native defrag engine (a Windows library): takes the mode it is started with, then ends the run.</summary>
        private class RecordingEngine : IDefragDll
        {
            /// <summary>
            /// Starts as Full and is overwritten by the mode that Start receives.
            /// </summary>
            public DefragmenterMode Mode = DefragmenterMode.Full;
            public event OnProgressHandler OnProgress { add { } remove { } }
            public event OnNextStageHandler OnNextStage { add { } remove { } }
            public event Action OnFinished;
            public event Action OnReleased { add { } remove { } }
            public bool IsBusy() => false;
            /// <summary>
            /// Records the mode, raises OnFinished at once on the caller's thread and reports a
            /// successful start.
            /// </summary>
            public bool Start(char volume, DefragmenterMode mode, int dbgLevel) { Mode = mode; OnFinished?.Invoke(); return true; }
            public void Stop() { }
            public string GetStatistics(DefragStatistics stat) => "";
            public void Dispose() { }
        }
    }
}
