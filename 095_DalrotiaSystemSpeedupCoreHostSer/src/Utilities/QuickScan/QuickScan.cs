/*
 * Runs a one-off quick scan for one cleaner category and records when it ran. A caller invokes
 * Start, which runs the subclass's Run and then Update. Each subclass sets Name in its
 * constructor, and that Name picks both the statistics keys Update writes and the log module
 * WriteLog uses. The Junk, Registry and Privacy subclasses each build a scanner, give it WriteLog
 * as its log callback, and log the totals the scanner returns through ref parameters.
 * DatabaseService must be injected by the Unity container before Start, because Update writes
 * through it.
 */
using Dalrotia.Optimizer.Analyzer.Scanners;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using System;
using System.Globalization;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities.QuickScan
{
    public abstract class QuickScan : IQuickScan
    {
        protected static readonly Random Rnd = new Random();

        /// <summary>
        /// Each subclass constructor sets this, and it prefixes the statistics keys in Update, so
        /// two subclasses with the same Name would write to the same database entries.
        /// </summary>
        protected CleanerName Name;

        protected abstract void Run();

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        public void Cancel()
        {
        }


        public void Start()
        {
            Run();
            // Update runs only after Run returns normally, so if a scan throws, no statistics are
            // written.
            Update();
        }

        protected void Update()
        {
            // Each key is the cleaner name joined with a statistics key, and both entries go into
            // the CleanerStatistics section; the second entry stores the current local time as a
            // Unix timestamp.
            DbAccessHelper.WriteLongValue(DatabaseService, @"CleanerStatistics", Name + StatisticsServiceKey.LastScanCanceled, 1);
            DbAccessHelper.WriteLongValue(DatabaseService, @"CleanerStatistics", Name + StatisticsServiceKey.InitialScanTimestamp, TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now));
        }

        protected void WriteLog(string s, bool error)
        {
            // This starts as an out-of-range enum value; each of the three named cleaners maps to
            // ACDModule, and any other Name keeps the cast value.
            LogModule module = unchecked((LogModule)(-1));
            switch (Name)
            {
                case CleanerName.Junk:
                    module = LogModule.ACDModule;
                    break;

                case CleanerName.Registry:
                    module = LogModule.ACDModule;
                    break;

                case CleanerName.Privacy:
                    module = LogModule.ACDModule;
                    break;
            }

            if (error)
            {
                Log.Error(module, s);
            }
            else
            {
                Log.Info(module, s, false);
            }
        }
    }

    public class JunkQuickScan : QuickScan
    {
        public JunkQuickScan()
        {
            Name = CleanerName.Junk;
        }

        protected override void Run()
        {
            long count = 0;
            long size = 0;
            // Giving the scanner WriteLog as its callback means its own messages are logged under
            // the same module as the summary line below.
            JunkScanner scanner = new JunkScanner
            {
                Log = WriteLog
            };
            // The file count and total size come back through the ref arguments, which start at
            // zero.
            scanner.CalculateJunk(ref count, ref size);
            WriteLog(
                string.Format(CultureInfo.CurrentCulture, @"Quick junk scanner found {0} files with total size {1}",
                    count, size), false);
        }
    }

    public class RegistryQuickScan : QuickScan
    {
        public RegistryQuickScan()
        {
            Name = CleanerName.Registry;
        }

        protected override void Run()
        {
            long issues = 0;
            RegistryScanner scanner = new RegistryScanner
            {
                Log = WriteLog
            };
            // Only an issue count comes back here, so the registry summary reports no size.
            scanner.CalculateJunk(ref issues);
            WriteLog(
                string.Format(CultureInfo.CurrentCulture, @"Quick registry scanner found {0} issues", issues), false);
        }
    }

    public class PrivacyQuickScan : QuickScan
    {
        public PrivacyQuickScan()
        {
            Name = CleanerName.Privacy;
        }

        protected override void Run()
        {
            long count = 0;
            long size = 0;
            PrivacyScanner scanner = new PrivacyScanner
            {
                Log = WriteLog
            };
            scanner.CalculateJunk(ref count, ref size);
            WriteLog(
                string.Format(CultureInfo.CurrentCulture, @"Quick privacy scanner found {0} files with total size {1}",
                    count, size), false);
        }
    }
}
