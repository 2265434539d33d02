namespace Dalrotia.Optimizer.UI.ViewModels
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Threading;
  using System.Windows;
  using System.Windows.Resources;

  using Dalrotia.Optimizer.Common.Tools;
  using Dalrotia.Optimizer.Core.Common.Library;
  using Dalrotia.Optimizer.Core.Services.Interface;

  /// <summary>
  /// Folder info for DiskExplorerInfoView listing
  /// </summary>
  public class DiskExplorerInfo : System.ComponentModel.INotifyPropertyChanged
  {
    #region Static Fields

    /// <summary>
    /// This runs once, when the type is first used. If it throws, every later use of the type fails
    /// with TypeInitializationException.
    /// </summary>
    private static readonly byte[] _defaultIcon = LoadDefaultIcon();

    #endregion

    #region Fields

    private DiskExplorerFolderInfoResponse _info;

    private DiskExplorerFolder _path;
    
    private long? _size;

    #endregion

    #region Public Events

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Public Properties

    /// <summary>
    /// Must be set before Folder is assigned, because the delegate started there dereferences it.
    /// </summary>
    public IDiskExplorerServiceClient DiskExplorerService { get; set; }

    /// <summary>
    /// Gets or sets the command.
    /// </summary>
    /// <value>
    /// The command.
    /// </value>
    public System.Windows.Input.ICommand Command { get; set; }

    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is visible.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is visible; otherwise, <c>false</c>.
    /// </value>
    public bool IsVisible { get; set; }

    /// <summary>
    /// Gets the bitmap used when showing a folder.
    /// </summary>
    /// <value>
    /// The bitmap.
    /// </value>
    public byte[] FolderBitmapData
    {
      get
      {
        // Once _info has been assigned, even by a failed response, these getters return its values
        // instead of the defaults.
        if (_info != null)
        {
          return _info.Icon;
        }
        return _defaultIcon;
      }
    }

    /// <summary>
    /// Gets the name of the folder in the user's language.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string FolderName
    {
      get
      {
        if (_info != null)
        {
          return _info.DisplayName;
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the path.
    /// </summary>
    /// <value>
    /// The path.
    /// </value>
    public string FolderPath
    {
      get
      {
        if (_info != null)
        {
          return _info.Path;
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the folder size.
    /// Can be null if calculating is in process.
    /// </summary>
    /// <value>
    /// The size.
    /// </value>
    public long? FolderSize
    {
      // Stays null while the size is being calculated, and also when any request or status step
      // fails.
      get
      {
        return _size;
      }
    }

    /// <summary>
    /// /Gets or sets the folder.
    /// Will calculate all folder information such as name, path, icon and total size in bytes.
    /// </summary>
    /// <value>
    /// The folder.
    /// </value>
    public DiskExplorerFolder Folder
    {
      set
      {
        _path = value;
        
        // PropertyChanged is raised from whatever thread runs this delegate. The args read Folder
        // when the delegate runs, so a newer assignment made before then is the one queried.
        TaskFactory.Start("update folder size " + _path, () =>
        {
          var args = new DiskExplorerFolderInfoArgs()
                     {
                       SessionId = Process.GetCurrentProcess().SessionId,
                       Folder = Folder
                     };

          // get folder info
          _info = DiskExplorerService.GetFolderInfo(args);

          // A failed info request hides the entry. IsVisible is raised by hand because its
          // auto-property does not notify.
          if (_info.Response != EResponse.Succeeded)
          {
            IsVisible = false;
            Update("IsVisible");
            return;
          }

          // update info
          Update("FolderName");
          Update("FolderPath");
          Update("FolderBitmapData");

          // request folder size
          var retval = DiskExplorerService.RequestFolderSize(args);

          switch (retval.Response)
          {
            // Both Succeeded and Started go on to polling, because both mean the size can be
            // fetched through GetStatus.
            case EResponse.Succeeded:
            case EResponse.Started:
              break;

            default:
              Log.Error(LogModule.UI, "DiskExplorer request foldersize error: " + retval.Response + " for " + _path);
              return;
          }

          DiskExplorerFolderSizeResponse status;

          // Polls every 200 ms for as long as the service reports Pending.
          while ((status = DiskExplorerService.GetStatus(args)).Response == EResponse.Pending)
          {
            Log.Verbose(LogModule.UI, "DiskExplorer request in progress for " + _path);
            Thread.Sleep(200);
          }

          if (status.Response != EResponse.Succeeded)
          {
            Log.Error(LogModule.UI, "DiskExplorer foldersize getstatus error: " + status.Response + " for " + _path);
            return;
          }

          // The size is only published after a Succeeded status. Any other outcome leaves
          // FolderSize null.
          _size = status.Size;
          Update("FolderSize");
        }, null);
      }

      get
      {
        return _path;
      }
    }

    #endregion

    #region Methods

    private static byte[] LoadDefaultIcon()
    {
      // The resource must be in the Styles.Standard assembly, and Application must be able to
      // resolve pack URIs at the time the type first loads.
      var uriResource  = new Uri("pack://application:,,,/Dalrotia.Optimizer.UI.Styles.Standard;component/Images/Icon/FolderLoading.ico");
      var resourceInfo = Application.GetResourceStream(uriResource);
      var stream = resourceInfo.Stream;
      var bytes = new byte[stream.Length];
      stream.Read(bytes, 0, bytes.Length);

      return bytes;
    }

    public void Update(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion
  }
}
