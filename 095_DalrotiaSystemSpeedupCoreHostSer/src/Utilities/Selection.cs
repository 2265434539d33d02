using System;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces.Model.Cleaner;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
  /// <summary>
  /// SeveralItems is a group change, and with an empty Contains it means every item.
  /// </summary>
  public enum SelectionType
  {
    SeveralItems,
    SingleItem,
    // used by the host services (095), declared nowhere: a group change (all items unless Contains narrows it)
    AllItems = SeveralItems
  }

  public class Selection
  {
    public SelectionType SelectionType;
    public bool Value;
    public Int64 Id;
    public string Contains;
    public object Args;
  }
}
