/*
 * Reports in-product message events to the backend by creating Counter resources. Each Increment
 * string names the action, campaign, UI language and product version. Requests are
 * fire-and-forget: the completion callback ignores both the status code and the returned resource.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IIpmCounter))]
    public class IpmCounter : IIpmCounter
    {
        private const string IpmReceivedActionName = "ipm_received";
        private const string IpmShownActionName = "ipm_shown";

        private readonly IRemoteResource<Counter> counterRemoteResource;

        [ImportingConstructor]
        public IpmCounter(IRemoteResource<Counter> counterRemoteResource)
        {
            this.counterRemoteResource = counterRemoteResource;
        }

        public void CountIpmRecieved(string campaignId)
        {
            // Uses the same counter format as CountIpmShown and differs only in the action name.
            SendCreateCounterRequest(CreateCounterString(IpmReceivedActionName, campaignId));
        }

        public void CountIpmShown(string campaignId)
        {
            SendCreateCounterRequest(CreateCounterString(IpmShownActionName, campaignId));
        }

        private void SendCreateCounterRequest(string increment)
        {
            counterRemoteResource.CreateAsync(new Resource<Counter> { Attributes = new Counter { Increment = increment } }, (code, resource) => { });
        }

        private string CreateCounterString(string action, string campaignId)
        {
            // Dots in the version become underscores so that they do not mix with the field
            // separators. For example, version 1.2.3 gives ipm_shown.<campaign>.<language>.1_2_3.
            return string.Format("{0}.{1}.{2}.{3}", action, campaignId, OeProductInfo.Instance.Culture.GetShortLanguageWithDash(), OeProductInfo.Instance.CurrentVersion.ToString().Replace('.', '_'));
        }
    }
}
