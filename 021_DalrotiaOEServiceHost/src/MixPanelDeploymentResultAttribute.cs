/*
 * Marks enum fields, such as DeploymentResult values, with an end-action event type that
 * license-update tracking reads to set the finished event's Type.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    
    /// <summary>
    /// The mixpanel deployment result attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MixPanelDeploymentResultAttribute : Attribute
    {
        /// <summary>
        /// When Failed, tracking also adds the result's description as the error reason.
        /// </summary>
        public readonly MixPanelEndActionEventType EndActionEventType;

        public MixPanelDeploymentResultAttribute(MixPanelEndActionEventType endActionEventType)
        {
            this.EndActionEventType = endActionEventType;
        }
    }
}
