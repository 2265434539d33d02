/*
 * Event args carrying a DeployErrorResult, which handlers can also replace through its public
 * setter.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface.Utility
{
    public class DeployErrorEventArgs : EventArgs
    {
        public DeployErrorEventArgs(DeployErrorResult deployErrorResult)
        {
            DeployErrorResult = deployErrorResult;
        }

        public DeployErrorResult DeployErrorResult { get; set; }
    }
}
