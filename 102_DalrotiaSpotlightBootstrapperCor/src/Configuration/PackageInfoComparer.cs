/*
 * Orders PackageInfo items by where their ids appear in a list that subclasses supply.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
  public abstract class PackageInfoComparer : Comparer<PackageInfo>
  {
    private List<string> _packageIdOrderedList;

    protected abstract List<string> GetOrderedPackageIdList();

    /// <summary>
    /// Asks the subclass for the list on first use and keeps it once it is non-null.
    /// </summary>
    protected List<string> PackageIdOrderedList => this._packageIdOrderedList ?? (this._packageIdOrderedList = this.GetOrderedPackageIdList());

    public override int Compare(PackageInfo x, PackageInfo y)
    {
      if (x == null && y == null)
        return 0;
      if (x == null)
        return -1;
      // Nulls sort first; otherwise the position difference decides, e.g. with list [a, b], b
      // against an unlisted id gives 1 - 999 = -998, so b comes first.
      return y == null ? 1 : this.GetPosition(x.PackageId) - this.GetPosition(y.PackageId);
    }

    private int GetPosition(string packageId)
    {
      // Matching ignores case; all unlisted ids share position 999 and so compare equal to each
      // other.
      int position = this.PackageIdOrderedList.FindIndex((Predicate<string>) (x => x.Equals(packageId, StringComparison.OrdinalIgnoreCase)));
      if (position != -1)
        return position;
      return 999;
    }
  }
}
