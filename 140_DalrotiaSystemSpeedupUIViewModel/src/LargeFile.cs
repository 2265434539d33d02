/*
 * Wraps a service-layer large-file record as a bindable item for a results list. It copies the
 * record's fields once at construction and maps its UNC path to a drive-letter path, which is then
 * used to open and preview the file. Preview decodes common image formats straight from disk on
 * every read. Other files get a 156x156 thumbnail built in the background, converted on the UI
 * dispatcher, cached, and announced through PropertyChanged so bindings read Preview again. Errors
 * are logged, and an exception in the getter itself returns a fallback image resource.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.UI.Common;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using System.Windows.Media.Animation;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class LargeFile : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances and only ever incremented, so each LargeFile built in the
        /// process gets its own AutomationId suffix: the first is LargeFile0, the next LargeFile1.
        /// </summary>
        private static int _instanceCount;
        /// <summary>
        /// Compared with FileExtension using default case-sensitive string equality, so "photo.JPG"
        /// yields "JPG", misses this list and goes down the thumbnail path.
        /// </summary>
        private readonly string[] _canUseAsBmpSource = new[] { "png", "jpg", "jpeg", "bmp", "tiff", "gif" };
        /// <summary>
        /// Thumbnail cache, set only by the background job in Preview after it succeeds; it stays
        /// null until then or when that job fails.
        /// </summary>
        private ImageSource _imageSource;

        public LargeFile(Core.Services.Interface.LargeFile file)
        {
            AutomationId = $"LargeFile{_instanceCount++}";
            FileName = file.FileName;
            Size = file.Size;
            Type = file.Type;
            FileId = file.Id;
            IsChecked = false;
            ModifiedDate = file.ModifiedDate;
            UncPath = file.Path;
            // OpenCommand and Preview use DisplayPath, while UncPath keeps the path exactly as the
            // service gave it.
            DisplayPath = UNCPath.RemapToDriveLetter(file.Path);
        }

        public long FileId { get; set; }
        public KnownFileTypes Type { get; set; }

        public string Icon => KnownFileType.GetIcon(Type);
        public string FileName { get; set; }
        public string UncPath { get; }
        public string DisplayPath { get; }

        public long Size { get; set; }

        /// <summary>
        /// Takes the text after the last dot: "report.final.pdf" gives "pdf", a name with no dot
        /// gives the whole name, and a null FileName gives null.
        /// </summary>
        public string FileExtension => FileName?.Split('.')?.ToList()?.Last();

        public DateTime ModifiedDate { get; set; }

        public string AutomationId { get; }

        public bool IsChecked { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; the thumbnail callback in Preview uses it to
        /// make bindings re-read the image.
        /// </summary>
        protected virtual void Update(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A new command is built on each get. It starts a process with the file path as its
        /// FileName, so the system opens the file with whatever it runs for that type; a missing
        /// file does nothing and exceptions are only logged.
        /// </summary>
        public ICommand OpenCommand => new Microsoft.Expression.Interactivity.Core.ActionCommand(() =>
        {
            try
            {
                if (File.Exists(DisplayPath))
                {
                    var process = new Process();
                    process.StartInfo.FileName = DisplayPath;
                    process.Start();
                }               
            }
            catch(Exception e)
            {
                Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.Framework, $"Cannot open file: {e.Message}");
            }
        });

        public ImageSource Preview
        {
            get
            {
                try
                {
                    // Image types are decoded straight from disk on every read and never cached.
                    if (_canUseAsBmpSource.Contains(FileExtension))
                    {
                        // FileShare.ReadWrite lets the file be read while another process still
                        // has it open for writing.
                        using (FileStream stream = new FileStream(DisplayPath, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            stream.Position = 0;

                            var imageSource = new System.Windows.Media.Imaging.BitmapImage();
                            imageSource.BeginInit();
                            // OnLoad makes the image decode the whole stream during EndInit, so it
                            // stays usable after the using block disposes the stream.
                            imageSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            imageSource.StreamSource = stream;
                            imageSource.EndInit();

                            return imageSource;
                        }                          
                    }
                    // The cache is set only when a job succeeds, so every read before then (or
                    // after a failure) can start another thumbnail job.
                    if (_imageSource == null)
                    {
                        TaskFactory.Start("GetThumbnail", () =>
                        {
                            try
                            {
                                var bitmapSource = ThumbnailHelper.GetThumbnail(DisplayPath, 156, 156, ThumbnailOptions.None);
                                // The image is created and PropertyChanged is raised on the
                                // application dispatcher, so the BitmapImage belongs to the UI
                                // thread that binds to it.
                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    using (var stream = new MemoryStream())
                                    {
                                        // The thumbnail is written to a memory stream as PNG and
                                        // then disposed, and the stream is rewound so the
                                        // BitmapImage reads it from the start.
                                        bitmapSource.Save(stream, ImageFormat.Png);
                                        bitmapSource.Dispose();
                                        stream.Position = 0;

                                        var imageSource = new System.Windows.Media.Imaging.BitmapImage();
                                        imageSource.BeginInit();
                                        imageSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                                        imageSource.StreamSource = stream;
                                        imageSource.EndInit();

                                        _imageSource = imageSource;
                                    }

                                    // Notifying "Preview" makes bindings call this getter again,
                                    // which now returns the cached _imageSource.
                                    this.Update("Preview");
                                }));
                            }
                            catch(Exception e)
                            {
                                // After a failure the cache stays null, so the next read of
                                // Preview tries again.
                                Log.Warning(Dalrotia.Optimizer.Common.Tools.LogModule.Msi, $"Error getting thumbnail: {e.Message}");
                            }                         
                        });
                    }
                    // For non-image files this is null on the first read, until the background job
                    // finishes.
                    return this._imageSource;
                }
                catch (Exception e)
                {
                    Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.Framework, $"Cannot load preview of file: {e.Message}");
                }
                // Reached only when the getter throws; it returns the named resource image
                // instead.
                return (ImageSource)System.Windows.Application.Current.FindResource("imgDuplicateFinder");
            }
        }
    }
}
