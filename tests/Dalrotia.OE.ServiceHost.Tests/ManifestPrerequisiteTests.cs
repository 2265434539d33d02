using System.IO;
using System.Linq;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using ServiceStack.Text;
using Xunit;

namespace Dalrotia.OE.ServiceHost.Tests
{
    [Collection("Host statics")]
    public class ManifestPrerequisiteTests
    {
        // Prerequisites: the manifest's prerequisites, read by the host's manifest reader and judged by its checker. On this machine
        // (no Chrome registered, nor as the default browser: the user's http choice is Firefox) an app needing Chrome, installed or as the
        // default browser, is left out of /apps, also beside a type the host doesn't know (skipped); the app without prerequisites stays,
        // and so do the app needing every model of a service to be installed or missing and the app needing Firefox as the default browser.
        [Fact]
        public void AppsWithUnmetPrerequisites_AreLeftOutOfApps()
        {
            var apps = new[] { RepositoryTests.App("antivirus", 20.5), RepositoryTests.App("safesearch", 20.5), RepositoryTests.App("passwords", 20.5), RepositoryTests.App("vpn", 20.5), RepositoryTests.App("tuneup", 20.5), RepositoryTests.App("privacy", 20.5) };
            var prerequisites = new[] { "[]", "[{\"type\":\"Browser\",\"value\":[\"GoogleChrome\"]}]", "[{\"type\":\"Future\",\"value\":1},{\"type\":\"Browser\",\"value\":[\"GoogleChrome\"]}]",
                "[{\"type\":\"AllServiceModelsOfType\",\"value\":\"antivirus\"}]", "[{\"type\":\"DefaultBrowser\",\"value\":[\"GoogleChrome\"]}]", "[{\"type\":\"DefaultBrowser\",\"value\":[\"MozillaFirefox\"]}]" };
            var json = "[" + string.Join(",", apps.Select((a, i) => JsonSerializer.SerializeToString(a).Replace("\"prerequisites\":[]", "\"prerequisites\":" + prerequisites[i]))) + "]";
            var requester = RepositoryTests.StartHost(out var container, json, apps);
            var firefox = Path.Combine(ServiceHostJobTests.TempDir(), "firefox.exe");
            File.WriteAllText(firefox, "");
            var hive = container.GetExportedValue<ISessionManager>().GetActiveSession().UserSid + @"\Software\";
            using (var choice = Microsoft.Win32.Registry.Users.CreateSubKey(hive + @"Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
                choice.SetValue("ProgId", "FirefoxURL");
            using (var command = Microsoft.Win32.Registry.Users.CreateSubKey(hive + @"Classes\FirefoxURL\shell\open\command"))
                command.SetValue("", "\"" + firefox + "\" -osint -url \"%1\"");

            var listed = RepositoryTests.Get<AppDetailInformation>(requester, "/apps?filter[usersid]=S-1-5-21-7").Select(r => r.Attributes.Prototype);
            Assert.Equal(new[] { "antivirus", "vpn", "privacy" }, listed);
        }
    }
}
