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
        // (no Chrome registered, nor as the default browser) an app needing Chrome, installed or as the default browser, is left out of
        // /apps, also beside a type the host doesn't know (skipped); the app without prerequisites stays, and so does the app needing
        // every model of a service to be installed or missing.
        [Fact]
        public void AppsWithUnmetPrerequisites_AreLeftOutOfApps()
        {
            var apps = new[] { RepositoryTests.App("antivirus", 20.5), RepositoryTests.App("safesearch", 20.5), RepositoryTests.App("passwords", 20.5), RepositoryTests.App("vpn", 20.5), RepositoryTests.App("tuneup", 20.5) };
            var prerequisites = new[] { "[]", "[{\"type\":\"Browser\",\"value\":[\"GoogleChrome\"]}]", "[{\"type\":\"Future\",\"value\":1},{\"type\":\"Browser\",\"value\":[\"GoogleChrome\"]}]",
                "[{\"type\":\"AllServiceModelsOfType\",\"value\":\"antivirus\"}]", "[{\"type\":\"DefaultBrowser\",\"value\":[\"GoogleChrome\"]}]" };
            var json = "[" + string.Join(",", apps.Select((a, i) => JsonSerializer.SerializeToString(a).Replace("\"prerequisites\":[]", "\"prerequisites\":" + prerequisites[i]))) + "]";
            var requester = RepositoryTests.StartHost(out _, json, apps);

            var listed = RepositoryTests.Get<AppDetailInformation>(requester, "/apps?filter[usersid]=S-1-5-21-7").Select(r => r.Attributes.Prototype);
            Assert.Equal(new[] { "antivirus", "vpn" }, listed);
        }
    }
}
