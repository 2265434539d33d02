/*
 * Tests for the firewall manager that drive its script-facing facade, rule grouping per program,
 * the auditor and its repairs, the updater's cached package lookup and the blocked-connection
 * notification pieces. The Page class lets JavascriptFacade run without a browser: marshalled
 * actions run at once on the calling thread and script calls return null. Changes made through
 * MsFirewallFacade are read back through SdkFactory's firewall object and through a fresh auditor,
 * so each step checks the state the previous one left.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dalrotia.FirewallManager.Core.DataTypes.Entities;
using Dalrotia.FirewallManager.Core.FirewallProduct;
using Dalrotia.FirewallManager.CodeBehind;
using Dalrotia.FirewallManager.Core.DataTypes.Interfaces;
using Dalrotia.FirewallManager.FirewallSdk;
using Dalrotia.FirewallManager.NotificationManager;
using Dalrotia.FirewallManager.Updater;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

namespace Dalrotia.Misc.Tests
{
    public class FirewallTests
    {
        /// <summary>The page and window as the host form hands them to the script object.</summary>
        sealed class Page : IBrowserControl, IMainApplication
        {
            /// <summary>
            /// Running the action inline keeps every facade call on the test thread and finished
            /// before the next assertion.
            /// </summary>
            public void InvokeIfNecessary(MethodInvoker action) => action();
            public object ExecuteScript(string functionName, params object[] args) => null;
            public object ExecuteCallback(object callback, object[] args) => null;
            public void MoveMe() { }
            public void CloseMe() { }
            public void MinimizeMe() { }
        }

        /// <summary>
        /// The rule name is the file name of the path, so "/opt/a.exe" yields "a.exe"; every rule
        /// made here is classified as Application.
        /// </summary>
        static FwRule Rule(string app, FwRuleDirection dir) =>
            new FwRule { Name = Path.GetFileName(app), ApplicationName = app, Direction = dir, ExeInfo = new ExecutableInfo(app), Classification = RuleClassification.Application };

        [Fact]
        public void RulesAndProfileSwitchesMadeOnThePageReadBackThroughTheNextCall()
        {
            var page = new Page();
            // One Page object serves as both the browser control and the main application.
            var facade = new JavascriptFacade(page, page);
            var json = new JavaScriptSerializer();
            // A local function that re-reads every rule through the facade, so each assertion sees
            // the state after the previous change.
            FwRule[] List() => json.Deserialize<FwRule[]>(facade.GetAndPersistAllRules("rules", false, null));
            // AddNewRule answers with an empty string on success.
            Assert.Equal("", facade.AddNewRule(json.Serialize(new FwRule { Name = "ssh in", LocalPorts = "22", Protocol = 6,
                Direction = FwRuleDirection.Inbound, Action = FwAction.Allow, Enabled = true, Classification = RuleClassification.Unknown })));

            var listed = List().Single(r => r.Name == "ssh in");
            Assert.Equal(("22", true), (listed.LocalPorts, listed.Enabled));
            // Passing the listed rule back with false switches it off; the next List call shows it
            // disabled.
            Assert.True(facade.ModifyRuleState("rules", json.Serialize(listed), false));
            Assert.False(List().Single(r => r.Name == "ssh in").Enabled);
            // RemoveRule reports 0 for the removed rule.
            Assert.Equal(0, facade.RemoveRule("rules", json.Serialize(List().Single(r => r.Name == "ssh in"))));
            Assert.DoesNotContain(List(), r => r.Name == "ssh in");

            Assert.True(facade.SetFirewallStatus((int)FwProfileType.Public, false));
            Assert.False(facade.GetFirewallStatus((int)FwProfileType.Public));
            Assert.True(facade.SetFirewallStatus((int)FwProfileType.Public, true));
            // The All query is checked only after Public has been switched back on.
            Assert.True(facade.GetFirewallStatus((int)FwProfileType.All));
        }

        [Fact]
        public void RulesAreGroupedPerProgramWithDirectionCounts()
        {
            var facade = new MsFirewallFacade();
            var rules = new[] { Rule("/opt/a.exe", FwRuleDirection.Inbound), Rule("/opt/a.exe", FwRuleDirection.Inbound | FwRuleDirection.Outbound),
                Rule("/opt/b.exe", FwRuleDirection.Outbound), new FwRule { ApplicationName = "SYSTEM", Classification = RuleClassification.System } };
            var programs = new ApplicationRules(facade).GroupingRulesByApplication(rules);

            // Two programs, a.exe and b.exe; the rule classified as System forms no group.
            Assert.Equal(2, programs.Count);
            var a = programs.Single(p => p.ExeInfo.Path == "/opt/a.exe");
            // A rule for both directions counts in each tally: a.exe has two inbound (Inbound,
            // both), one outbound (both) and two rules.
            Assert.Equal((2, 1, 2), (a.InCount, a.OutCount, a.Rules.Count));
            // No file exists at /opt/a.exe, since the test never creates one.
            Assert.False(a.FileExists);
        }

        [Fact]
        public void AuditFindsDisabledProfileAndBlockedInboundAndRepairsThem()
        {
            var facade = new MsFirewallFacade();
            // The starting rule count, so the check below depends only on what this test adds.
            var rules = facade.GetAllRules().Count;
            facade.DisableFirewallForProfile(FwProfileType.Public);
            facade.SetInboudConnectionStatus(FwProfileType.Domain, FwInboundConnectionOption.BLOCK);
            facade.AddProgramException("tool", "/opt/tool.exe", (int)FwProfileType.All);
            // One AddProgramException call for all profiles adds two rules, read back through
            // SdkFactory's firewall object.
            Assert.Equal(rules + 2, SdkFactory.GetFirewallSdk().GetAllRules().Count);

            var issues = new FirewallAuditor(facade).AuditFirewall();
            // The auditor reports exactly these two issues, in this order.
            Assert.Equal(new[] { AuditResultIdentifier.FWSTATUS_DISABLE_PUBLIC, AuditResultIdentifier.INBOUND_BLOCK_PRIVATE },
                issues.Select(i => i.ResultIdentifier).ToArray());

            issues.ForEach(i => i.ExecuteRepairAction());
            Assert.True(facade.IsFirewallEnabledForProfile(FwProfileType.All));
            Assert.Equal(FwInboundConnectionOption.ALLOW, facade.GetInboundConnectionStatus(FwProfileType.Domain));
            // A fresh audit after the repairs finds no issues.
            Assert.Empty(new FirewallAuditor(facade).AuditFirewall());
        }

        [Fact]
        public void UpdaterUsesOnlyAPresentCachedPackage()
        {
            var checker = new UpdateChecker();
            var package = checker.GetUpdatePackagePath();
            Assert.StartsWith(ProductInfo.TempFolderPath, package);
            // File.Delete raises no error for a missing file, so this only makes sure no package
            // is present.
            File.Delete(package);
            // With no file on disk, the cached package lookup returns null.
            Assert.Null(checker.CheckForLocalUpdatePackage());
            Directory.CreateDirectory(ProductInfo.TempFolderPath);
            // Any content will do; only the presence of the file at that path is checked.
            File.WriteAllText(package, "msi");
            Assert.Equal(package, checker.CheckForLocalUpdatePackage());
            File.Delete(package);
        }

        [Fact]
        public void BlockedConnectionHandlerRunsAndTaskTemplateNamesItsEvent()
        {
            // The handler runs in-process with one argument set for a blocked connection and must
            // return without throwing.
            Dalrotia.FirewallManager.NotificationHandler.Program.Main(new[] { "4", "8", "%%14593", "10.0.0.5", "445", "6", "50000", @"C:\app.exe" });
            Assert.False(new LauncherNotify().SendNotification(30, "blocked", "aoe://showgui?service=firewall"));

            var tasks = new ScheduledTasks();
            var xml = tasks.PrepareTemplateData(new ResourceLoader().LoadStringResource("Dalrotia.FirewallManager.NotificationManager.SchedTaskTemplate.xml"), "5157");
            var doc = XDocument.Parse(xml);
            Assert.Contains("EventID=5157", doc.ToString());
            // The Command element is found by local name so the template's XML namespace need not
            // be matched.
            Assert.EndsWith("Dalrotia.FirewallManager.NotificationHandler.exe\"", doc.Descendants().First(e => e.Name.LocalName == "Command").Value);
        }
    }
}
