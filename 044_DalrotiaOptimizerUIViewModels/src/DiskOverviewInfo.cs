/*
 * Describes one disk for an overview view: its name, total and free byte counts, a SMART status, a
 * details command and a texts object. FreeSizeText and DiskSizeText pass the sizes through
 * FileSizeConverter into localized format strings. AvailableSpace maps the free fraction onto the
 * degrees of a circle. Only SmartStatus and SmartDetailsCommand raise PropertyChanged when set.
 * Setting DiskName, DiskSize or FreeSize raises no notification.
 */
using System;

using System.ComponentModel;
using Dalrotia.Optimizer.UI.Styles.Standard;
using System.Windows.Input;
using Dalrotia.Optimizer.UI.Resources.Text; 

using SWM = System.Windows.Media;

namespace Dalrotia.Optimizer.UI.ViewModels
{
  public class DiskOverviewInfo: INotifyPropertyChanged
  {
    #region fields
    private int _smartStatus;
    private ICommand _smartDetailsCommand;

    #endregion
    #region properties

    public string DiskName { get; set; }

    public long DiskSize { get; set; }

    public long FreeSize { get; set; }

    public int SmartStatus
    {
      get
      {
        return _smartStatus;
      }
      set
      {
        _smartStatus = value;
        OnPropertyChanged("SmartStatus");
      }

    }

    public ICommand SmartDetailsCommand
    {
      get
      {
        return _smartDetailsCommand;
      }
      set
      {
        _smartDetailsCommand = value;
        OnPropertyChanged("SmartDetailsCommand");
      }
    }

    public Object Texts { get; set; }

    public string FreeSizeText
    {
      get
      {
        return String.Format(Localization.DiskOverviewFreeSpace, FormatSize(FreeSize));
      }
    }

    public string DiskSizeText
    {
      get
      {
        return String.Format(Localization.DiskOverviewFullSpace, FormatSize(DiskSize));
      }
    }

    

    public double AvailableSpace
    {
      // Total input => 360 degrees
      get
      {
        // For example, FreeSize 25 and DiskSize 100 give 0.25 * 360 = 90. Because the division is
        // on doubles, a DiskSize of 0 yields NaN or infinity instead of throwing.
        return ((double)FreeSize / (double)DiskSize) * 360;
      }
    }

    #endregion

    #region methods
    /// <summary>
    /// Calls the converter's Convert method directly, with no target type or parameter and with the
    /// invariant culture, then casts the result to string.
    /// </summary>
    private string FormatSize(long value)
    {
      FileSizeConverter converter = new FileSizeConverter();
      return (string)converter.Convert(value, null, null, System.Globalization.CultureInfo.InvariantCulture);
    }

    #endregion

    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Copying the handler to a local keeps an unsubscribe on another thread from nulling it
      // between the check and the call.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
  }
}
