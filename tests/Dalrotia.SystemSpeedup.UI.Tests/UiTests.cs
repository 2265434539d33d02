/*
 * Runs UI pieces directly: the shell extension's desktop cleaner on a temporary folder, its
 * context menus built from a file or folder selection, its licence check against the 32-bit HKLM
 * registry view, settings checkbox rows resolved through a Unity container, and the page proxy
 * with stub pages. The fakes at the bottom keep the last call they received, so a test can assert
 * what the code sent. Message handlers are registered on Messenger.Default against the test
 * instance and capture the field of the message the test checks.
 */
using System;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.DesktopCleaner;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ShellExtension.Utils;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Xunit;

namespace Dalrotia.SystemSpeedup.UI.Tests
{
    public class UiTests
    {
        // Shell extension (116): "By type - Images" moves the desktop's images into a dated folder under the backup folder.
        [Fact]
        public void DesktopCleanerMovesImagesIntoBackupFolder()
        {
            // A fresh folder name per run (Guid "N" format, no dashes) keeps runs from meeting
            // each other's leftovers.
            var desk = Path.Combine(Path.GetTempPath(), "ssdc" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(desk);
            // The upper-case ".JPG" makes the test require the Images category to match regardless
            // of case; notes.txt is the file that must stay where it is.
            File.WriteAllText(Path.Combine(desk, "photo.JPG"), "x");
            File.WriteAllText(Path.Combine(desk, "notes.txt"), "x");
            try
            {
                new Dalrotia.SystemSpeedup.UI.ShellExtension.DesktopCleaner().ConsolidateByExtension(DesktopCleanerFileTypeCategory.Images, desk, "");
                // The backup folder holds a dated subfolder whose name the test cannot know, so
                // all directories are searched; Single() fails unless exactly one file was moved.
                var moved = Directory.GetFiles(Path.Combine(desk, "Dalrotia_Optimizer_Backups"), "*", System.IO.SearchOption.AllDirectories);
                Assert.Equal("photo.JPG", Path.GetFileName(moved.Single()));
                // Only the ending of the parent folder's name is checked, because the leading part
                // changes with the date.
                Assert.EndsWith("_Image", Path.GetFileName(Path.GetDirectoryName(moved[0])));
                Assert.True(File.Exists(Path.Combine(desk, "notes.txt")));
            }
            finally
            {
                // The recursive delete also removes the backup folder, and it runs even when an
                // assertion failed.
                Directory.Delete(desk, true);
            }
        }

        // Shell extension (116), as Explorer asks for it: a right click on files shows the product's menu with the
        // file search entry (and its icon); on a folder the file search entry hides itself.
        [Fact]
        public void ShellMenuShowsFileSearchForFilesNotFolders()
        {
            var files = new Dalrotia.SystemSpeedup.UI.ShellExtension.SystemSpeedupContextMenu.SystemSpeedupFilesMenu();
            // The selected file is never created; the menu is built from the given folder and
            // selection list.
            files.Initialize(Path.GetTempPath(), new[] { Path.Combine(Path.GetTempPath(), "a.txt") });
            // The top-level entry is looked up by its Name key; the cast throws if that entry is
            // not a ToolStripMenuItem.
            var item = (System.Windows.Forms.ToolStripMenuItem)files.QueryContextMenu().Items["SystemSpeedupContextMenu"];
            Assert.NotNull(item.Image);
            Assert.Contains(item.DropDownItems.Cast<System.Windows.Forms.ToolStripItem>(), i => i.Name == "FileSearchContextMenu");

            var folders = new Dalrotia.SystemSpeedup.UI.ShellExtension.SystemSpeedupContextMenu.SystemSpeedupFoldersMenu();
            // The folder menu gets null as the first argument and the folder itself as the
            // selection.
            folders.Initialize(null, new[] { Path.GetTempPath() });
            var strip = folders.QueryContextMenu();
            Assert.DoesNotContain(((System.Windows.Forms.ToolStripMenuItem)strip.Items["SystemSpeedupContextMenu"]).DropDownItems.Cast<System.Windows.Forms.ToolStripItem>(),
                i => i.Name == "FileSearchContextMenu");
        }

        // Shell extension (116): a paid state with a future expiry is not paid until the MyA values are there too.
        [Fact]
        public void ShellLicenseNeedsMyAEntries()
        {
            const string root = @"SOFTWARE\Dalrotia\Speedup";
            // Registry32 selects the 32-bit view of HKLM, which is the view this test writes and
            // clears.
            var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            try
            {
                // Clearing MyA first makes the first IsPaid call run without those values; passing
                // false means a missing key does not throw.
                hklm.DeleteSubKeyTree(root + @"\MyA", false); // the host's licence store may have left its values in Mono's registry
                using (var general = hklm.CreateSubKey(root + @"\General"))
                {
                    general.SetValue("LicenseState", "Paid");
                    // The expiry is written as text in the current culture's default DateTime
                    // format, 30 days ahead.
                    general.SetValue("Expiration", DateTime.Now.AddDays(30).ToString());
                }
                // A paid state with a future expiry alone must still report not paid.
                Assert.False(ProductLicense.IsPaid());
                // Each of the listed names is written with an empty string value.
                using (var mya = hklm.CreateSubKey(root + @"\MyA"))
                    foreach (var name in new[] { "Adress", "Check", "Date", "Last", "Number", "Type", "Value", "Version" })
                        mya.SetValue(name, "");
                Assert.True(ProductLicense.IsPaid());
            }
            finally
            {
                // Both keys are removed whatever the outcome, and again without throwing if they
                // are absent.
                hklm.DeleteSubKeyTree(root + @"\General", false);
                hklm.DeleteSubKeyTree(root + @"\MyA", false);
            }
        }

        // Settings rows (132): a changed value goes to the settings service and tells the section's other rows.
        [Fact]
        public void SettingsRowSavesValueAndNotifiesSection()
        {
            var settings = new FakeSettings();
            // Feature availability Yes means the row is not blocked, so the change goes straight
            // through.
            var row = new SettingsParameterCheckboxInfo(Container(settings, LicenseFeatureAvailable.Yes)) { Section = "SystemCare", Key = "AutoClean", Default = false };
            string refreshed = null;
            Messenger.Default.Register<RefreshSettingsMessage>(this, m => refreshed = m.Name);

            // Setting Value alone triggers the save and the refresh message; no command or
            // explicit save call is needed.
            row.Value = true;

            // The true checkbox value reaches the service as "1", joined by FakeSettings into
            // "Section/Key=Value".
            Assert.Equal("SystemCare/AutoClean=1", settings.Last);
            Assert.Equal("SystemCare", refreshed);
        }

        // Settings rows (132): while the licence shows the Pro badge, a Pro row keeps its value and asks for the upgrade page.
        [Fact]
        public void ProRowIsBlockedWithoutLicence()
        {
            var settings = new FakeSettings();
            // NoVisible is the availability that shows the Pro badge; ProBadgeOrigin is the origin
            // the upgrade message must carry.
            var row = new SettingsParameterCheckboxInfo(Container(settings, LicenseFeatureAvailable.NoVisible))
            { Section = "SystemCare", Key = "AutoClean", Default = false, ProFeature = LicenseFeature.SilentMode, ProBadgeOrigin = ShowUpgradeNowMessageOrigin.Settings };
            ShowUpgradeNowMessageOrigin? origin = null;
            Messenger.Default.Register<ShowUpgradeNowMessage>(this, m => origin = m.Origin);

            row.Value = true;

            // Last stays null only if SetValue was never called, so the value was not saved.
            Assert.Null(settings.Last);
            Assert.Equal(ShowUpgradeNowMessageOrigin.Settings, origin);
        }

        // Page host (091): a page whose view model refuses to show leaves the current page active.
        [Fact]
        public void ProxyKeepsPageWhenNewPageRefuses()
        {
            var container = new UnityContainer();
            var first = new PageA();
            var second = new PageB();
            var firstVm = new PageVm(true);
            var secondVm = new PageVm(false);
            // Pages and their view models are registered as named object instances; the view model
            // names are the page names with "ViewModel" appended, and the proxy is expected to
            // find them that way.
            container.RegisterInstance<object>("A", first);
            container.RegisterInstance<object>("B", second);
            container.RegisterInstance<object>("PageAViewModel", firstVm);
            container.RegisterInstance<object>("PageBViewModel", secondVm);
            // The container is given through the Container property, not the constructor.
            var proxy = new Proxy { Container = container };

            proxy.SetActivePage("A");
            proxy.SetActivePage("B");

            // Counts traced: the first call shows A once; the second hides A once, asks B once (B
            // refuses), and shows A again, so A ends with Shown 2 and Hidden 1 and stays active.
            Assert.Same(first, proxy.ActivePage);
            Assert.Equal(1, secondVm.Shown);
            Assert.Equal(1, firstVm.Hidden);
            Assert.Equal(2, firstVm.Shown);
        }

        /// <summary>
        /// Builds a container holding the given fake settings client and a licence fake that
        /// reports the given availability for every feature.
        /// </summary>
        private static IUnityContainer Container(FakeSettings settings, LicenseFeatureAvailable available)
        {
            var container = new UnityContainer();
            container.RegisterInstance<ISettingsServiceClient>(settings);
            container.RegisterInstance<ILicenseServiceClient>(new FakeLicense { Available = available });
            return container;
        }

        private class PageA { }
        private class PageB { }

        /// <summary>
        /// Counts show and hide calls; OnShowView returns the flag given to the constructor, which
        /// decides whether the page accepts being shown.
        /// </summary>
        private class PageVm : IViewModelEvents
        {
            private readonly bool _accept;
            public int Shown, Hidden;
            public PageVm(bool accept) { _accept = accept; }
            public bool OnShowView() { Shown++; return _accept; }
            public void OnHideView() { Hidden++; }
        }

        /// <summary>
        /// Makes ProxyViewModel usable in a test: InitializeView does nothing and every page change
        /// uses a fixed left scroll animation.
        /// </summary>
        private class Proxy : ProxyViewModel
        {
            protected override void InitializeView() { }

            protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation)
            {
                direction = PanelAnimationInfo.Direction.Left;
                animation = PanelAnimationInfo.Animation.Scroll;
            }
        }

        /// <summary>
        /// Keeps only the last SetValue call as "Section/Key=Value"; GetValue echoes the requested
        /// default, so rows start at their Default, and ValueChanged is never raised.
        /// </summary>
        private class FakeSettings : ISettingsServiceClient
        {
            public string Last;
            public SettingsServiceRoot Root { get; set; }
            public event SettingsValueChangedEventHandler ValueChanged;
            public DefaultResponse SetValue(SettingsSetArgs args) { Last = args.Section + "/" + args.Key + "=" + args.Value; return new DefaultResponse(); }
            public SettingsGetResponse GetValue(SettingsGetArgs args) => new SettingsGetResponse { Value = args.Default };
            public DefaultResponse ResetValues() => new DefaultResponse();
        }

        /// <summary>
        /// Answers every feature query with the Available field, so one container can set up a
        /// licensed or a Pro-badge case.
        /// </summary>
        private class FakeLicense : ILicenseServiceClient
        {
            public LicenseFeatureAvailable Available;
            public event LicenseValidatedEventHandler LicenseValidated;
            public LicenseResponse GetLicense() => new LicenseResponse();
            public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args) => new LicenseFeatureResponse { Available = Available };
            public DefaultResponse OpenConnect(ConnectSectionArgs args) => new DefaultResponse();
            public DefaultResponse ActivateLicense(LicenseActivateArgs args) => new DefaultResponse();
        }
    }
}
