/*
 * Event data naming the application package an operation concerns; the constructor passes the
 * package through Guard.NotNull, so a null package is rejected.
 */
using System;
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    public class OperationEventArgs : EventArgs
    {
        public ApplicationPackageInfo PackageInfo { get; }

        public OperationEventArgs(ApplicationPackageInfo packageInfo)
        {
            PackageInfo = Guard.NotNull(packageInfo, nameof(packageInfo));
        }
    }
}
