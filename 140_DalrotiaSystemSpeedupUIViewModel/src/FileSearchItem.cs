/*
 * Loads file details for a search result known only by its Id. Reading Item, Icon or Thumbnail
 * calls load, which pushes the instance onto a shared static stack and wakes the background loader
 * started by StartLoaderThread. The loader asks FileFinder for the file and passes the result to
 * Update, which stores it, raises change notifications and posts icon conversion to the static
 * Dispatcher. QueryPath gives a blocking route by waiting on an event that Update sets. FileFinder
 * and Dispatcher are static and must be assigned before any item loads.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;


namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class FileSearchItem : INotifyPropertyChanged
    {
        public static IFileSearchServiceClient FileFinder;
        /// <summary>
        /// Returns at once if the file is loaded; reading Item here also enqueues a load. Otherwise
        /// it blocks until Update runs, and path and name stay null when no file was found.
        /// </summary>
        public bool QueryPath(out string path, out string name)
        {
            if (Item != null)
            {
                path = Item.Path;
                name = Item.FileName;
                return true;
            }
            try
            {
                _waitForUpdate = new ManualResetEvent(false);
                if (!load())
                {
                    _waitForUpdate.WaitOne();
                }

                path = Item?.Path;
                name = Item?.FileName;
            }
            finally
            {
                // Disposed and cleared in finally so a later Update sees null; the catch in Update
                // covers a set racing with this dispose.
                _waitForUpdate.Dispose();
                _waitForUpdate = null;
            }

            return Item != null;
        }

        public SearchFile Item
        {
            get
            {
                load();
                return _item;
            }
        }

        public ImageSource Icon
        {
            get
            {
                load();
                return _icon;
            }
        }

        /// <summary>
        /// Gives a fallback glyph string while Icon is null, and an empty string once it is set.
        /// </summary>
        public string NoIconIcon
        {
            get
            {
                if (Icon == null)
                {
                    return "\uE016";
                }
                return "";
            }
        }

        public ImageSource Thumbnail
        {
            get
            {
                try
                {
                    // Built from the shell on each read using the full path; any failure yields
                    // null.
                    load();
                    if (Item == null)
                    {
                        return null;
                    }
                    using (ShellFile file = ShellFile.FromFilePath(Path.Combine(Item.Path, Item.FileName)))
                    {
                        return file.Thumbnail.MediumBitmapSource;
                    }
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// True only for names whose NameToType result is KnownFileTypes.Other; false while
        /// unloaded.
        /// </summary>
        public bool ShowThumbnail
        {
            get
            {
                if (Item?.FileName != null)
                {
                    return Item?.FileName.NameToType() == KnownFileTypes.Other;
                }
                return false;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public long Id { get; internal set; }

        /// <summary>
        /// The _loading flag stops repeated reads from pushing the item again while a request is
        /// pending, so they cause one fetch.
        /// </summary>
        bool load()
        {
            if (_item != null)
            {
                return true;
            }
            if (!_loading)
            {
                _loading = true;
                _queue.Push(this);
                _enqueued.Set();
            }
            return false;
        }

        /// <summary>
        /// Runs on the loader thread. A null item still clears _loading so a later read can retry,
        /// and still releases a QueryPath waiter.
        /// </summary>
        void Update(SearchFile item)
        {
            if (item != null)
            {
                _item = item;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Item)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Thumbnail)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowThumbnail)));
                // The icon is loaded on this thread; only its conversion and the Icon
                // notifications go to the Dispatcher at ApplicationIdle priority.
                var icon = ShellIcon2.LoadIcon(Path.Combine(Item?.Path, Item?.FileName));
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    _icon = ShellIcon2.ConvertAndClosecon(icon);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Icon)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NoIconIcon)));
                }));
            }

            _loading = false;
            try
            {
                _waitForUpdate?.Set();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private ManualResetEvent _waitForUpdate = null;

        /// <summary>
        /// A stack, so the most recently requested item is fetched first.
        /// </summary>
        static ConcurrentStack<FileSearchItem> _queue = new ConcurrentStack<FileSearchItem>();
        /// <summary>
        /// Each Set wakes the loader once, and that pass drains the whole stack, so several pushes
        /// need only one wake.
        /// </summary>
        static AutoResetEvent _enqueued = new AutoResetEvent(false);
        static ManualResetEvent _stop = new ManualResetEvent(false);
        private ImageSource _icon;
        bool _loading = false;
        private SearchFile _item;
        public static Dispatcher Dispatcher { get; set; }
        public static void StartLoaderThread()
        {
            _stop.Reset();
            _loader = TaskFactory.Start("StartLoaderThread", () =>
            {
                // Checks stop without blocking, then sleeps on _enqueued; StoptLoaderThread sets
                // both so the loop exits.
                while (!_stop.WaitOne(0))
                {
                    _enqueued.WaitOne();
                    while (_queue.TryPop(out var item))
                    {
                        var file = FileFinder.GetFile(new FileSearchGetFileArgs { FileId = item.Id })?.File;
                        item.Update(file);
                    }
                }
            });
        }

        static Task _loader;
        /// <summary>
        /// Completes pending items with null so waiters return, then signals stop and waits at most
        /// one second for the loader.
        /// </summary>
        public static void StoptLoaderThread()
        {
            while (_queue.TryPop(out var item))
            {
                item.Update(null);
            }
            _stop.Set();
            _enqueued.Set();
            _loader.Wait(1000);
        }
    }
}
