/*
 * Resolves the main app's view models from Unity containers whose service clients are fakes, then
 * drives them as the views would and checks pages, settings and service arguments. Each fake
 * records the arguments it receives and offers methods (Report, Finish, Progress) that raise its
 * events, so a test can push host events into a view model at a chosen moment. Page objects are
 * empty classes registered as named object instances, and tests assert the type of ActivePage to
 * see which page a view model switched to. The master scanner fake uses a semaphore so the test
 * can wait for the background polling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.UI.Tests
{
    // Screen families of the main app's view models (140), driven the way the views and the main window drive them.
    public class ViewModelTests
    {
        // File finders: the duplicate finder's type page starts with every file type (not the file search's options) but images checked, keeps the
        // ignore-small-files option in the settings ("1"/"0"), and moves the wizard on to the scan.
        [Fact]
        public void DuplicateFinderTypePageStoresOptionAndStartsScan()
        {
            // Services are registered before any view model is resolved, because Unity fills the
            // constructors from what is registered at that moment.
            var c = new UnityContainer();
            var settings = new FakeSettings();
            c.RegisterInstance<ISettingsServiceClient>(settings);
            // One FakeSettings object serves both interfaces, so settings writes and analytics
            // events go to the same fake.
            c.RegisterInstance<IMixpanelServiceClient>(settings);
            var main = c.Resolve<DuplicateFinderMainViewModel>();
            // The main view model and the scan page are registered by name, so the type page and
            // the wizard can reach them by those names.
            c.RegisterInstance<object>("DuplicateFinderMainViewModel", main);
            c.RegisterInstance<object>("DuplicateFinderScan", new DuplicateFinderScan());
            var page = c.Resolve<Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.DuplicateFinderFileTypeSelectionViewModel>();

            // Not every item starts checked, so the all-checked state is false at first.
            Assert.False(page.AllItemsChecked);
            Assert.DoesNotContain(page.Items, i => i.Type == KnownFileTypes.Folder || i.Type == KnownFileTypes.NameOrPath); // the file search's own options
            // FakeSettings echoes the requested default, so this true is the option's own default
            // value.
            Assert.True(page.NextButtonOptionValue);
            page.NextButtonOptionValue = false;
            // Unchecking the option writes "0" to the Tools section; Values keeps every write, so
            // Contains finds it among others.
            Assert.Contains("Tools/DuplicateFileFinderIgnoreSmallFiles=0", settings.Values);
            // Next should switch the main view model's active page to the scan page registered
            // above.
            page.NextCommand.Execute(null);
            Assert.IsType<DuplicateFinderScan>(main.ActivePage);
            // With every item unchecked, Next must no longer be executable; ForEach needs Items to
            // be a List.
            page.Items.ForEach(i => i.IsChecked = false);
            Assert.False(page.NextCommand.CanExecute(null));
        }

        // Shredders: a free-space shred shows its progress per disk, can be cancelled, and ends on the result page.
        [Fact]
        public void FreeSpaceShredShowsProgressThenResult()
        {
            var c = new UnityContainer();
            var service = new FakeShredder();
            c.RegisterInstance<IPartitionShredderServiceClient>(service);
            // A container-controlled lifetime makes DataShredderModel a single instance, so the
            // main and progress view models share one model and see the same cancel flag.
            c.RegisterType<DataShredderModel>(new ContainerControlledLifetimeManager());
            var main = c.Resolve<FreeSpaceShredderMainViewModel>();
            var progress = c.Resolve<FreeSpaceShredderProgressViewModel>();
            // Page objects are registered after the view models are resolved; they are only looked
            // up by name when a page changes.
            c.RegisterInstance<object>("FreeSpaceShredderProgress", new FreeSpaceShredderProgress());
            c.RegisterInstance<object>("FreeSpaceShredderProgressViewModel", progress);
            c.RegisterInstance<object>("FreeSpaceShredderResult", new FreeSpaceShredderResult());

            // OnShowView is called before shredding starts, as when the user opens the screen.
            main.OnShowView();
            // Two drives are passed; the last argument is the display text of the selection.
            main.DataShredderModel.StartShredding(new List<string> { @"C:\", @"D:\" }, ShredderMethods.Basic_Random_1_Pass, ShreddingFeature.freespace, "C, D");
            Assert.IsType<FreeSpaceShredderProgress>(main.ActivePage);
            Assert.Equal(ShreddingFeature.freespace, service.Args.Feature); // the host's name for it; the pages show the shredder's texts
            Assert.Equal(Localization.FreeSpaceShredderShreddingTitle, progress.ShreddingTitle);
            // A progress event for D:\ makes that partition's name the progress page's subtitle.
            service.Report(@"D:\", 0.5);
            Assert.Equal(@"D:\", progress.ShreddingSubtitle);
            // Cancel must reach both the fake service and the shared model.
            progress.CancelCommand.Execute(null);
            Assert.True(service.Cancelled && main.DataShredderModel.IsCancelled);
            // Finish reports C:\ as processed and D:\ as failed with reason Cancelled; the main
            // view model must still move on to the result page.
            service.Finish(@"C:\", @"D:\");

            Assert.IsType<FreeSpaceShredderResult>(main.ActivePage);
        }

        // Uninstaller: the run sends the chosen applications to the service; each progress event marks the outcome
        // of one application and names the next.
        [Fact]
        public void UninstallRunMarksEachApplication()
        {
            var c = new UnityContainer();
            var service = new FakeUninstaller();
            c.RegisterInstance<IUninstallerServiceClient>(service);
            // The page is resolved with only the uninstaller fake registered; the items are given
            // directly, as the previous page would.
            var page = c.Resolve<UninstallerProgressViewModel>();
            var changed = new List<string>();
            // Every raised property name is collected so the test can check that the progress bar
            // was notified.
            page.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            page.Items = new List<ApplicationViewItem> { new ApplicationViewItem { Id = 1, Name = "a" }, new ApplicationViewItem { Id = 2, Name = "b" } };

            // OnShowView sends the run and returns true; the fake answers Success.
            Assert.True(page.OnShowView());
            // The service must receive the chosen applications in list order, by Id.
            Assert.Equal(new uint[] { 1, 2 }, service.Args.ApplicationsToUninstall.Select(a => a.Id));
            // Traced: application 1 succeeded at index 1 of 2, so item 0 is marked successful, the
            // next id 2 names item "b" as the progress text, and the test expects a progress value
            // of 50.
            service.Progress(new UninstallationProgressResponse { UninstallationId = 1, UninstallationSucceeded = true, UninstallationIndex = 1, TotalUninstallations = 2, NextUninstallationId = 2, NextUninstallationIndex = 2 });

            Assert.True(page.Items[0].OperationSuccessful);
            // Item 1 has no outcome yet, so its OperationSuccessful stays null rather than false.
            Assert.Null(page.Items[1].OperationSuccessful);
            Assert.Equal("b", page.ProgressText);
            Assert.Equal(50, page.ProgressValue);
            Assert.Contains("ProgressValue", changed); // the progress bar moves
        }

        // Settings (desktop cleaner page): a file type typed into the input box is cut to its extension, added to the
        // images list and saved to the desktop-cleaner service.
        [Fact]
        public void DesktopCleanerAddsTypedExtensionToImages()
        {
            var c = new UnityContainer();
            var service = new FakeDesktopCleaner();
            c.RegisterInstance<ISettingsServiceClient>(new FakeSettings());
            c.RegisterInstance<ILicenseServiceClient>(new FakeLicense());
            c.RegisterInstance<IDesktopCleanerServiceClient>(service);
            // The typed text has a leading "*" and a name before the extension; the test expects
            // only ".webp" to be kept.
            c.RegisterInstance<IInputBoxDialog>(new FakeInput { Typed = "*photo.webp" });
            var page = c.Resolve<Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Settings.Pages.SettingsDesktopCleanerPageViewModel>();
            // Key is cast to string to find the Images list row among the page's setting rows.
            var images = page.Items.OfType<SettingsParameterStringListInfo>().Single(l => (string)l.Key == "Images");

            // Showing the page loads the saved extensions from the fake, which starts with ".jpg".
            page.OnShowView();
            // AddCommand opens the input box, which the fake answers at once, and then saves the
            // list.
            images.AddCommand.Execute(null);

            Assert.Equal(DesktopCleanerConsolidationType.Images, service.Saved.ConsolidationType);
            // The saved list keeps the loaded ".jpg" first and appends ".webp".
            Assert.Equal(new[] { ".jpg", ".webp" }, service.Saved.Extensions);
        }

        // One-click fix (cleaner scan page): showing the page starts the master scanner in cleaner mode; the polled
        // statistics show the registry scanner's count; leaving the page cancels the scan.
        [Fact]
        public void CleanerScanShowsRegistryCountWhileRunning()
        {
            var c = new UnityContainer();
            var scanner = new FakeScanner();
            c.RegisterInstance<IMasterScannerServiceClient>(scanner);
            c.RegisterInstance<IMixpanelServiceClient>(new FakeSettings());
            c.RegisterInstance<ISettingsServiceClient>(new FakeSettings());
            c.RegisterInstance<ILicenseServiceClient>(new FakeLicense());
            var page = c.Resolve<CleanerScanningViewModel>();

            page.OnShowView();
            Assert.Equal(MasterScannerMode.Cleaner, scanner.Started.Mode);
            // The fake releases the semaphore on the second poll, which can only happen after the
            // first poll's statistics were handled; the ten-second timeout makes a hang fail the
            // test.
            Assert.True(scanner.Polled.Wait(10000));
            // Leaving the page is what must cancel the scan.
            page.OnHideView();

            // 42 is the Value of the Registry detail the fake returns on every poll.
            Assert.Equal(42, page.ProgressSize);
            Assert.True(scanner.Cancelled);
        }

        // Disk tools (defragmenter): opening the defragmenter shows the drive selection, unless the host reports an
        // analysis the user started (not one of the boot optimizer's), which is then shown instead; the main menu is blocked.
        [Fact]
        public void DefragmenterOpensOnTheUsersRunningAnalysis()
        {
            var c = new UnityContainer();
            // The fake starts out reporting a busy analysis requested by the boot optimizer.
            var defrag = new FakeDefrag { Requester = DefragRequester.BootOptimizer };
            c.RegisterInstance<IDefragmenterServiceClient>(defrag);
            c.RegisterInstance<object>("DefragmenterSelectDrives", new DefragmenterSelectDrives());
            c.RegisterInstance<object>("DefragmenterAnalyze", new DefragmenterAnalyze());
            // The main window view model is resolved and registered by name so the defragmenter
            // can reach it to block the main menu.
            var window = c.Resolve<MainWindowViewModel>();
            c.RegisterInstance<object>("MainWindowViewModel", window);
            var main = c.Resolve<DefragmenterMainViewModel>();

            main.OnShowView();
            // An analysis requested by the boot optimizer leaves the drive selection page showing.
            Assert.IsType<DefragmenterSelectDrives>(main.ActivePage);
            // Only the requester changes between the two shows; the busy status and drive C in
            // analysis mode stay the same.
            defrag.Requester = DefragRequester.DiskDefragmenter;
            main.OnShowView();

            Assert.IsType<DefragmenterAnalyze>(main.ActivePage);
            Assert.True(window.BlockMainMenu);
        }

        /// <summary>
        /// Empty page classes; the tests only check their type through ActivePage.
        /// </summary>
        private class DefragmenterSelectDrives { }

        private class DefragmenterAnalyze { }

        /// <summary>
        /// GetStatus always answers Busy with drive C in analysis mode and the current Requester;
        /// the other members return null.
        /// </summary>
        private class FakeDefrag : IDefragmenterServiceClient
        {
            public DefragRequester Requester;
            public DefragmenterGetStatusResponse GetStatus() => new DefragmenterGetStatusResponse
            {
                Response = EResponse.Busy, Requester = Requester,
                Drives = new List<DefragmenterDriveStatus> { new DefragmenterDriveStatus { Drive = 'C', Mode = Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter.DefragmenterMode.Analysis } }
            };
            public DefaultResponse Start(StartDefragmenterArgs args) => null;
            public DefaultResponse Cancel(CancelDefragmenterArgs args) => null;
            public DefragmenterGetStatisticsResponse GetStatistics() => null;
            public DefaultResponse RunWinDefragTrim(TrimDefragmenterArgs args) => null;
        }

        /// <summary>
        /// Cancelled is volatile and Polled is a semaphore because the view model polls GetStatus
        /// in the background while the test thread waits.
        /// </summary>
        private class FakeScanner : IMasterScannerServiceClient
        {
            public MasterServiceStartScanArgs Started;
            public volatile bool Cancelled;
            public readonly System.Threading.SemaphoreSlim Polled = new System.Threading.SemaphoreSlim(0);
            private int _polls;
            /// <summary>
            /// Start keeps the arguments so the test can check the scan mode, and answers Ok.
            /// </summary>
            public DefaultResponse Start(MasterServiceStartScanArgs args) { Started = args; return new DefaultResponse { Response = EResponse.Ok }; }
            public DefaultResponse Cancel() { Cancelled = true; return new DefaultResponse(); }
            public MasterServiceStatusResponse<MasterScannerStatistics> GetStatus()
            {
                if (++_polls == 2) Polled.Release(); // the first poll's statistics have been shown
                return new MasterServiceStatusResponse<MasterScannerStatistics>
                {
                    Response = EResponse.Running,
                    Statistics = new MasterScannerStatistics { Progress = 10, Statistics = new List<MasterScannerDetail> { new MasterScannerDetail { Scanner = MasterServiceScanner.Registry, Value = 42 } } }
                };
            }
        }

        private class FreeSpaceShredderProgress { }

        private class DuplicateFinderScan { }

        private class FreeSpaceShredderResult { }

        /// <summary>
        /// Shred keeps its arguments and raises OnStarted synchronously; Report and Finish raise
        /// the progress and finished events when the test calls them.
        /// </summary>
        private class FakeShredder : IPartitionShredderServiceClient
        {
            public PartitionShredderArgs Args;
            public event PartitionShredderStartedEventHandler OnStarted;
            public event PartitionShredderProgressEventHandler OnProgress;
            public event PartitionShredderFinishedEventHandler OnFinished;
            public event PartitionShredderDisksEventHandler OnDisks;
            public DefaultResponse QueryPhysicalDisks() => new DefaultResponse();
            public DefaultResponse Shred(PartitionShredderArgs args) { Args = args; OnStarted?.Invoke(this); return new DefaultResponse(); }
            public bool Cancelled;
            public DefaultResponse Cancel() { Cancelled = true; return new DefaultResponse(); }
            /// <summary>
            /// The partition name and value are passed through unchanged as CurrentPartition and
            /// ProgressPromille.
            /// </summary>
            public void Report(string partition, double promille) => OnProgress?.Invoke(this, new PartitionShredderProgressEventArgs { CurrentPartition = partition, ProgressPromille = promille });
            public Dalrotia.SystemSpeedup.Core.Services.Interface.Response.PartitionShredderResponse GetStatus() => new Dalrotia.SystemSpeedup.Core.Services.Interface.Response.PartitionShredderResponse();

            /// <summary>
            /// Builds a finished event with one processed partition, one failed partition with
            /// reason Cancelled and none remaining.
            /// </summary>
            public void Finish(string done, string failed) => OnFinished?.Invoke(this, new PartitionShredderFinishedEventArgs
            {
                ProcessedPartitions = new List<string> { done },
                ErrorPartitions = new List<FailedEntry> { new FailedEntry { path = failed, Reason = DeletionErrors.Cancelled } },
                RemainingPartitions = new List<string>()
            });
        }

        /// <summary>
        /// UninstallApplications keeps its arguments and answers Success; Progress raises the
        /// progress event with the response the test builds.
        /// </summary>
        private class FakeUninstaller : IUninstallerServiceClient
        {
            public UninstallerUninstallListArgs Args;
            public event OnGetApplicationsListFinished OnFinishedQueryApplications;
            public event OnUninstallationProgressChanged UninstallationProgressChanged;
            public ApplicationsQueryResponse QueryApplicationsList(ApplicationQueryArgs args) => new ApplicationsQueryResponse();
            public ApplicationsListResponse GetApplicationsList() => new ApplicationsListResponse();
            public DefaultResponse RemoveRegistryEntryOfItem(UninstallerRemoveRegistryItemArgs args) => new DefaultResponse();
            public DefaultResponse UninstallApplications(UninstallerUninstallListArgs args) { Args = args; return new DefaultResponse { Response = EResponse.Success }; }
            public DefaultResponse CancelUninstallation() => new DefaultResponse();
            public void Progress(UninstallationProgressResponse response) => UninstallationProgressChanged?.Invoke(response);
        }

        /// <summary>
        /// LoadExtensions always returns ".jpg"; SaveExtensions keeps the last arguments for the
        /// test to read.
        /// </summary>
        private class FakeDesktopCleaner : IDesktopCleanerServiceClient
        {
            public DesktopCleanerSaveExtensionsArgs Saved;
            public DesktopCleanerLoadExtensionsResponse LoadExtensions(DesktopCleanerLoadExtensionsArgs args) =>
                new DesktopCleanerLoadExtensionsResponse { Response = EResponse.Ok, Extensions = new List<string> { ".jpg" } };
            public DefaultResponse SaveExtensions(DesktopCleanerSaveExtensionsArgs args) { Saved = args; return new DefaultResponse(); }
        }

        /// <summary>
        /// Both ShowDialog overloads copy Typed into Input and return true, as if the user typed it
        /// and pressed OK.
        /// </summary>
        private class FakeInput : IInputBoxDialog
        {
            public string Typed;
            public string Input { get; set; }
            public bool? ShowDialog() => ShowDialog(null, null);
            public bool? ShowDialog(string title, string text) { Input = Typed; return true; }
        }

        /// <summary>
        /// Internal so other tests in the assembly can use it; Values keeps every SetValue call in
        /// order as "Section/Key=Value", and GetValue echoes the requested default.
        /// </summary>
        internal class FakeSettings : ISettingsServiceClient, IMixpanelServiceClient
        {
            public DefaultResponse SendEvent(MixpanelSendEventArgs args) => new DefaultResponse();
            public List<string> Values = new List<string>();
            public SettingsServiceRoot Root { get; set; }
            public event SettingsValueChangedEventHandler ValueChanged;
            public DefaultResponse SetValue(SettingsSetArgs args) { Values.Add(args.Section + "/" + args.Key + "=" + args.Value); return new DefaultResponse(); }
            public SettingsGetResponse GetValue(SettingsGetArgs args) => new SettingsGetResponse { Value = args.Default };
            public DefaultResponse ResetValues() => new DefaultResponse();
        }

        /// <summary>
        /// Reports every feature as available, so no page under test is blocked by the Pro badge.
        /// </summary>
        private class FakeLicense : ILicenseServiceClient
        {
            public event LicenseValidatedEventHandler LicenseValidated;
            public LicenseResponse GetLicense() => new LicenseResponse();
            public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args) => new LicenseFeatureResponse { Available = LicenseFeatureAvailable.Yes };
            public DefaultResponse OpenConnect(ConnectSectionArgs args) => new DefaultResponse();
            public DefaultResponse ActivateLicense(LicenseActivateArgs args) => new DefaultResponse();
        }
    }
}
