/*
 * Event data for a completed accumulated download; it carries the package item list exactly as the
 * constructor received it.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.ServiceHost
{
    public class AccumulatedDownloadCompletedEventArgs : EventArgs
    {
        private readonly List<IPackageItem> package;

        public AccumulatedDownloadCompletedEventArgs(List<IPackageItem> package)
        {
            this.package = package;
        }

        public List<IPackageItem> Package
        {
            get { return package; }
        }
    }
}
