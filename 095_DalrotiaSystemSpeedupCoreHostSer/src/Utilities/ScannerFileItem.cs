/*
 * Adapts a scan result record to the ICleanerFileItem interface by forwarding each property to a
 * matching Prop* member of the ScanResultFileItem base, so reads and writes through either view
 * change the same stored values. Items are built either from a database result row or from a file
 * location, and both routes are handled entirely by the base constructors.
 */
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
  public class ScannerFileItem : ScanResultFileItem, ICleanerFileItem
  {
    public ScannerFileItem(DatabaseBackendExecuteResultItem data) : base(data)
    {
    }

    /// <summary>
    /// fallbackIsDir defaults to false and is passed to the base unchanged along with the location.
    /// </summary>
    public ScannerFileItem(string location, bool fallbackIsDir = false) : base(location, fallbackIsDir) { }

    /// <summary>
    /// Content holds no state: the getter always returns default(CleanerItemContent) and the setter
    /// discards its value, so an assigned Content cannot be read back.
    /// </summary>
    public CleanerItemContent Content
    {
      get { return default(CleanerItemContent); }
      set { }
    }

    public string RuleCategory
    {
      get { return PropRuleCategory; }
      set { PropRuleCategory = value; }
    }

    public string RuleSubcategory
    {
      get { return PropRuleSubCategory; }
      set { PropRuleSubCategory = value; }
    }

    public long AccessedTime
    {
      get { return PropAccessedTime; }
      set { PropAccessedTime = value; }
    }

    public int Attributes
    {
      get { return PropAttributes; }
      set { PropAttributes = value; }
    }

    public long CreatedTime
    {
      get { return PropCreatedTime; }
      set { PropCreatedTime = value; }
    }

    public string Filename
    {
      get { return PropFileName; }
      set { PropFileName = value; }
    }

    public int Flags
    {
      get { return PropFlags; }
      set { PropFlags = value; }
    }

    public long ModifiedTime
    {
      get { return PropModifiedTime; }
      set { PropModifiedTime = value; }
    }

    public long Size
    {
      get { return PropSize; }
      set { PropSize = value; }
    }

    public int Checked
    {
      get { return PropChecked; }
      set { PropChecked = value; }
    }

    /// <summary>
    /// The base keeps the reason as an int, so both accessors cast; an int with no named enum
    /// member still round-trips unchanged.
    /// </summary>
    public CleanerItemReason Reason
    {
      get { return (CleanerItemReason)PropReason; }
      set { PropReason = (int)value; }
    }

    public string Warning
    {
      get { return PropWarning; }
      set { PropWarning = value; }
    }

    public string Tags
    {
      get { return PropTags; }
      set { PropTags = value; }
    }

    public string Caption
    {
      get { return PropCaption; }
      set { PropCaption = value; }
    }
  }
}
