/*
 * Event data carrying a sideloaded extension package; the constructor stores the package as given,
 * without a null check.
 */
using System;

using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    public class SideloadedEventArgs : EventArgs
    {
        public SideloadedEventArgs(ExtensionPackageInfo packageInfo)
        {
            PackageInfo = packageInfo;
        }

        public ExtensionPackageInfo PackageInfo { get; }
    }
}
