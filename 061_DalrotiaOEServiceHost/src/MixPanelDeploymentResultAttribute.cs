/*
 * Tags a DeploymentResult enum field with the analytics end-action type that LicenseUpdater reads
 * when reporting how an update ended.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    [AttributeUsage(AttributeTargets.Field)]
    public class MixPanelDeploymentResultAttribute : Attribute
    {
        public readonly MixPanelEndActionEventType EndActionEventType;

        public MixPanelDeploymentResultAttribute(MixPanelEndActionEventType endActionEventType)
        {
            EndActionEventType = endActionEventType;
        }
    }
}
