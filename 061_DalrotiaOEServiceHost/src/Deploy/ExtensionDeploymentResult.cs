/*
 * Lists the outcomes of a browser extension deployment. Attributes pair each outcome with a
 * readable description and an end-action event type of success, cancelled or error.
 */
using System.ComponentModel;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    /// <summary>
    /// Member values are set explicitly, so they stay the same if the members are reordered.
    /// </summary>
    public enum ExtensionDeploymentResult
    {
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Success)]
        [Description("Extension side loaded")]
        SideLoaded = 18,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Cancelled)]
        [Description("Setup was skipped because extension is already sideloaded")]
        ExtensionAlreadySideloaded = 19,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        [Description("Deployment failed")]
        Failed = 5,
    }
}
