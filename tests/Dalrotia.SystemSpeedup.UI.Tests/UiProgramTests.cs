/*
 * Tests two UI-side pieces without a host. The first is the boot optimizer analyse page's cancel
 * command, checked against FakeBootOptimizer, which counts Stop calls. The second is the Startup
 * Guard change cache, read from a file the test writes. The cache test moves the local application
 * data folder into a temp directory for its run and deletes that directory afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Popup;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Xunit;

namespace Dalrotia.SystemSpeedup.UI.Tests
{
    public class UiProgramTests
    {
        // Boot optimizer analyse page (140): Cancel stays disabled until the analysis can be cancelled, then stops it.
        [Fact]
        public void AnalyzeCancelStopsBootOptimizerOnceCancellable()
        {
            var optimizer = new FakeBootOptimizer();
            var vm = new BootOptimizerAnalyzeViewModel { BootOptimizer = optimizer };

            // CanBeCancelled starts false, so Cancel is disabled.
            Assert.False(vm.CancelCommand.CanExecute(null));
            vm.CanBeCancelled = true;
            Assert.True(vm.CancelCommand.CanExecute(null));
            // Executing Cancel must call Stop on the optimizer exactly once.
            vm.CancelCommand.Execute(null);

            Assert.Equal(1, optimizer.Stops);
        }

        // Popup (094): Startup Guard shows an entry until it was shown 3 times; closing the popup (Ignore) ends it at once.
        [Fact]
        public void StartupGuardCacheDropsShownAndIgnoredEntries()
        {
            var home = Path.Combine(Path.GetTempPath(), "ssgc" + Guid.NewGuid().ToString("N"));
            // On Unix systems .NET takes LocalApplicationData from XDG_DATA_HOME, so the cache
            // lands under the temp folder; the variable is cleared in finally.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            try
            {
                var cache = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Dalrotia\SystemSpeedup\cache"));
                // Tab-separated lines of name, path and shown count: a has been shown twice, b
                // never.
                File.WriteAllLines(Path.Combine(cache.FullName, "StartupGuard.cache"), new[] { "a\tC:\\a.exe\t2", "b\tC:\\b.exe\t0" });
                // Only b is left after both are marked shown, as traced in ShownThenIgnored.
                Assert.Equal(new[] { "b" }, ShownThenIgnored());
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
                Directory.Delete(home, true);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string[] ShownThenIgnored()
        {
            // Both lines are read back as entries.
            var items = StartupGuardChangesCache.Get();
            Assert.Equal(2, items.Count);
            // Marking both shown raises a from 2 to 3, its limit, so a is dropped; b goes from 0
            // to 1 and stays.
            StartupGuardChangesCache.MarkAsShown(items);
            var left = StartupGuardChangesCache.Get().Select(i => i.Name).ToArray();
            // Ignore ends every remaining entry at once, whatever its count, so the next Get is
            // empty.
            StartupGuardChangesCache.Ignore(StartupGuardChangesCache.Get());
            Assert.Empty(StartupGuardChangesCache.Get());
            return left;
        }

        /// <summary>
        /// Only Stop does anything, and it counts its calls. The events are never raised, and the
        /// other members return null.
        /// </summary>
        private class FakeBootOptimizer : IBootOptimizerService
        {
            public int Stops;
            public event BootOptimizerProgressEventHandler OnProgress;
            public event BootOptimizerFinishedEventHandler OnFinished;
            public event BootOptimizerStartedEventHandler OnStarted;
            public event BootOptimizerDisplayNewItemEventHandler OnNewItemDetails;
            public DefaultResponse Stop() { Stops++; return new DefaultResponse(); }
            public DefaultResponse Disconnect() => null;
            public DefaultResponse Analyze(BootOptimizerStartAnalyzeArgs args) => null;
            public DefaultResponse Optimize(BootOptimizerOptimizeArgs args) => null;
            public DefaultResponse StartAutorunDelayed(BootOptimizerStartDelayArgs args) => null;
            public DefaultResponse StartServicesDelayed() => null;
            public BootOptimizerHistoryResponse GetBootHistory(BootOptimizerGetHistoryArgs args) => null;
            public DefaultResponse Migrate(BootOptimizerMigrateArgs args) => null;
            public DefaultResponse DeleteItemsFromDb(BootOptimizerDeleteArgs args) => null;
        }
    }
}
