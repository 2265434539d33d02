/*
 * Presents a read-only list whose items are fetched from an items provider one page at a time, as
 * the indexer asks for them. Reading an index requests its page and, depending on the offset
 * within it, one neighbour, then trims the cache. Each request fetches synchronously, converts the
 * raw range to T and stores it under its page index. Pages live in two dictionaries kept in step,
 * one for items and one for last-touch times. They are evicted when more than MaxCountPage are
 * held or when untouched longer than PageTimeout, except page 0. Count is fetched lazily with the
 * same QueryArgs, which must be set before any read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Dalrotia.Optimizer.Core.Common;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.UI.ViewModels.Utilities
{
    public class VirtualizingList<T> : IList<T>, IList
    {
        /// <summary>
        /// Source of both the item ranges and the total count; every call passes the current
        /// QueryArgs.
        /// </summary>
        private readonly IItemsProvider<CleanerItemsSubcategoryItemData> _itemsProvider;
        /// <summary>
        /// Cache limit: CleanUpPages evicts the least recently touched pages, skipping page 0,
        /// until no more than this many remain.
        /// </summary>
        public int MaxCountPage { get { return 5; } }
        public IItemsProvider<CleanerItemsSubcategoryItemData> ItemsProvider
        {
            get { return _itemsProvider; }
        }

        /// <summary>
        /// The default of 100 items per page applies to the constructors that take no page size.
        /// </summary>
        private readonly int _pageSize = 100;
        public int PageSize
        {
            get
            {
                return _pageSize;
            }
        }

        /// <summary>
        /// Milliseconds a page other than page 0 may stay untouched before CleanUpPages drops it.
        /// 10000 applies when no timeout is passed.
        /// </summary>
        private readonly long _pageTimeout = 10000;
        public long PageTimeout
        {
            get
            {
                return _pageTimeout;
            }
        }

        /// <summary>
        /// -1 means the count has not been fetched, so Count fetches it on its first read. A
        /// fetched 0 is kept and not fetched again.
        /// </summary>
        protected int _count = -1;

        /// <summary>
        /// A null value marks a page that has been requested but holds no items, because loading
        /// has not finished or every fetch attempt returned null.
        /// </summary>
        private readonly Dictionary<int, IList<T>> _pages = new Dictionary<int, IList<T>>();
        /// <summary>
        /// Holds one entry per key in _pages. RequestPage, Reload and CleanUpPages add and remove
        /// the two together.
        /// </summary>
        private readonly Dictionary<int, DateTime> _pageTouchTimes = new Dictionary<int, DateTime>();

        private CleanerItemsQuerySubcategoryRangeArgs _queryArgs;
        public CleanerItemsQuerySubcategoryRangeArgs QueryArgs
        {
            get { return _queryArgs; }
            // Only replaces the arguments. Cached pages and Count are kept, so Reload is needed to
            // refetch under the new query.
            set
            {
                _queryArgs = value;
            }
        }

        /// <summary>
        /// Turns each fetched raw range into the page of T that is cached. It is set only by the
        /// constructors that take it.
        /// </summary>
        private Converter<IList<CleanerItemsSubcategoryItemData>, IList<T>> _converter;

        public VirtualizingList(IItemsProvider<CleanerItemsSubcategoryItemData> itemsProvider, int pageSize, int pageTimeout)
        {
            _itemsProvider = itemsProvider;
            _pageSize = pageSize;
            _pageTimeout = pageTimeout;
        }

        public VirtualizingList(IItemsProvider<CleanerItemsSubcategoryItemData> itemsProvider, int pageSize, int pageTimeout, Converter<IList<CleanerItemsSubcategoryItemData>, IList<T>> converter, CleanerItemsQuerySubcategoryRangeArgs queryArgs)
        {
            _itemsProvider = itemsProvider;
            _pageSize = pageSize;
            _pageTimeout = pageTimeout;
            _converter = converter;
            _queryArgs = queryArgs;
        }

        /// <summary>
        /// The page size and timeout keep their defaults of 100 items and 10000 ms here.
        /// </summary>
        public VirtualizingList(IItemsProvider<CleanerItemsSubcategoryItemData> itemsProvider, Converter<IList<CleanerItemsSubcategoryItemData>, IList<T>> converter, CleanerItemsQuerySubcategoryRangeArgs queryArgs)
        {
            _itemsProvider = itemsProvider;
            _converter = converter;
            _queryArgs = queryArgs;
        }

        public VirtualizingList(IItemsProvider<CleanerItemsSubcategoryItemData> itemsProvider, int pageSize)
        {
            _itemsProvider = itemsProvider;
            _pageSize = pageSize;
        }

        public VirtualizingList(IItemsProvider<CleanerItemsSubcategoryItemData> itemsProvider)
        {
            _itemsProvider = itemsProvider;
        }

        /// <summary>
        /// Incremented before each fetch attempt and decremented once the provider returns or
        /// QueryArgs is found null, so it counts fetches in progress.
        /// </summary>
        protected int _countLoading;

        public T this[int index]
        {
            get
            {
                // With PageSize 100, index 250 maps to page 2, offset 50, and no neighbour is
                // requested because 50 is exactly half. Index 260 (offset 60) also requests page 3
                // when Count is at least 300. Index 230 (offset 30) also requests page 1.
                int pageIndex = index / PageSize;
                int pageOffset = index % PageSize;

                RequestPage(pageIndex);

                if (pageOffset > PageSize / 2 && pageIndex < Count / PageSize)
                    RequestPage(pageIndex + 1);

                if (pageOffset < PageSize / 2 && pageIndex > 0)
                    RequestPage(pageIndex - 1);

                // Cleanup runs after the requests, so the page just touched is the newest and the
                // last to be evicted.
                CleanUpPages();
                // A page still empty after loading, or one shorter than the offset such as a final
                // partial page, yields default(T) rather than an exception.
                if (!_pages.ContainsKey(pageIndex) || _pages[pageIndex] == null)
                    return default(T);

                if (_pages[pageIndex] != null && _pages[pageIndex].Count < pageOffset + 1)
                    return default(T);

                return _pages[pageIndex][pageOffset];
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public virtual int Count
        {
            get
            {
                // Calls the provider only while no count is stored.
                if (_count == -1)
                    LoadCount();
                return _count;
            }

            protected set
            {
                _count = value;
            }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        bool IList.Contains(object value)
        {
            return Contains((T)value);
        }

        public bool Contains(T item)
        {
            // Searches only pages currently in memory, so an item on an evicted or unloaded page
            // is reported absent.
            return LoadedItems.Contains(item);
        }

        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Walks the list through the indexer, so enumeration loads pages one after another and
            // evicts old ones as it goes. Count is re-read on every step.
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        public bool FirstPageLoaded
        {
            get
            {
                // True only once page 0 has been populated, not merely requested.
                return _pages.ContainsKey(0) && _pages[0] != null;                
            }
        }

        public List<T> LoadedItems
        {
            get
            {
                List<T> list = new List<T>();
                // Keys are sorted so items come out in list order. Gaps between cached pages are
                // skipped, so positions here need not match list indexes.
                var keysArray = _pages.Keys.ToList();
                keysArray.Sort();
                foreach (var index in keysArray)
                {
                    if (_pages[index] != null)
                    {
                        list.AddRange(_pages[index]);
                    }
                }
                return list;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        int IList.IndexOf(object value)
        {
            return IndexOf((T)value);
        }

        public int IndexOf(T item)
        {
            // Always -1: the item is not searched for, even among loaded pages.
            return -1;
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void Reload()
        {
            // The keys are copied because pages are removed and re-added during the loop.
            List<int> keysArray = new List<int>(_pageTouchTimes.Keys);
            foreach (int index in keysArray)
            {
                // A fetch that returns null runs CleanUpPages, which can drop other pages during
                // this loop; this check skips any already gone.
                if (_pageTouchTimes.ContainsKey(index))
                {
                    _pages.Remove(index);
                    _pageTouchTimes.Remove(index);
                    Trace.WriteLine("Removed Page: " + index);

                    // Re-requesting refetches the page at once and gives it a fresh touch time.
                    RequestPage(index);
                }
            }
            // Count is refreshed after the pages, using the same QueryArgs.
            LoadCount();
        }

        private void CleanUpPages()
        {
            List<int> keys;
            try
            {
                // A failure while copying the keys is logged, and this cleanup pass is skipped.
                keys = new List<int>(_pageTouchTimes.Keys);
            }
            catch(Exception ex)
            {
                Log.Error(LogModule.UI, ex.Message);
                return;
            }

            if (keys.Count > MaxCountPage)
            {
                // Sorted oldest touch first. With six pages cached, the oldest page other than
                // page 0 is removed; page 0 is passed over and stays.
                keys.Sort((x, y) => _pageTouchTimes[x].CompareTo(_pageTouchTimes[y]));
                int index = 0;
                while(_pages.Count > MaxCountPage)
                {
                    if (keys[index] != 0)
                    {
                        // OnPageLoad is raised before each removal for size, not for removals by
                        // timeout.
                        if (OnPageLoad != null)
                            OnPageLoad();
                        _pages.Remove(keys[index]);
                        _pageTouchTimes.Remove(keys[index]);
                        Trace.WriteLine("Removed Page: " + keys[index]);
                    }
                    index++;
                }
            }

            // Timeout pass over the same key snapshot. The ContainsKey check skips keys already
            // removed in the size pass.
            foreach (int key in keys)
            {
                if (_pageTouchTimes.ContainsKey(key) && key != 0)
                {
                    if ((DateTime.Now - _pageTouchTimes[key]).TotalMilliseconds > PageTimeout)
                    {
                        _pages.Remove(key);
                        _pageTouchTimes.Remove(key);
                        Trace.WriteLine("Removed Page: " + key);
                    }
                }
            }
        }

        protected virtual void PopulatePage(int pageIndex, IList<T> page)
        {
            try
            {
                Trace.WriteLine("Page populated: " + pageIndex);

                // The result is stored only if the page is still tracked. A page evicted while it
                // was being fetched stays dropped, and its result is discarded.
                if (_pages.ContainsKey(pageIndex))
                    _pages[pageIndex] = page;

                // Collects the keys of every populated page, so OnPagePopulate listeners see which
                // pages now hold items.
                List<int> loadedPages = new List<int>();
                foreach (var p in _pages)
                {
                    if (p.Value != null)
                    {
                        loadedPages.Add(p.Key);
                    }
                }

                if (OnPagePopulate != null)
                {
                    OnPagePopulate(loadedPages);
                }
            }
            catch (Exception ex)
            {
                // Failures while storing the page or in a listener are logged and not rethrown.
                Log.Error(LogModule.Cleaner, "Can't populate page, error: " + ex.Message);
            }
        }

        protected virtual void RequestPage(int pageIndex)
        {
            // A new page gets a null placeholder and a touch time before loading, so CleanUpPages
            // sees it during retries. An existing key, even one still null, only has its touch
            // time refreshed and is not fetched again.
            if (!_pages.ContainsKey(pageIndex))
            {
                _pages.Add(pageIndex, null);
                _pageTouchTimes.Add(pageIndex, DateTime.Now);
                Trace.WriteLine("Added page: " + pageIndex);
                LoadPage(pageIndex);
            }
            else
            {
                _pageTouchTimes[pageIndex] = DateTime.Now;
            }
        }

        protected virtual void LoadCount()
        {
            Count = FetchCount();
        }

        protected virtual void LoadPage(int pageIndex)
        {
            _countLoading++;
            // Loading is synchronous: the caller waits for the fetch, including retries. An
            // exception from FetchPage propagates before PopulatePage runs and leaves the null
            // placeholder.
            PopulatePage(pageIndex, FetchPage(pageIndex));
        }

        /// <summary>
        /// Used for fetch the server result
        /// </summary>
        protected IList<T> FetchPage(int pageIndex)
        {
            // Allows two retries, so there are up to three provider calls per page.
            return FetchPage(pageIndex, 2);
        }

        private IList<T> FetchPage(int pageIndex, int retries)
        {            
            if (QueryArgs == null)
            {
                _countLoading--;
                throw new InvalidOperationException("QueryArgs is null");
            }
            // Fetches PageSize items starting at pageIndex × PageSize; with PageSize 100, page 2
            // covers items 200 to 299.
            IList<CleanerItemsSubcategoryItemData> result = ItemsProvider.FetchRange(pageIndex*PageSize, PageSize, QueryArgs);
            _countLoading--;
            // A null result is retried after 50 ms only while the page is still tracked after a
            // cleanup. With retries 2, attempts run with 2, then 1, then 0. A third null returns
            // null and leaves the page as an empty placeholder.
            if (result == null)
            {
                int count = retries;
                CleanUpPages();
                if (_pages.ContainsKey(pageIndex))
                {
                    if (count-- > 0)
                    {
                        System.Threading.Thread.Sleep(50);
                        
                        // Restores the counter for the next attempt, which decrements it again.
                        _countLoading++;
                        return FetchPage(pageIndex, count);
                    }
                }
                return null;
            }

            return _converter(result);
        }

        protected int FetchCount()
        {
            if (QueryArgs == null)
            {
                throw new ArgumentNullException("QueryArgs is null");
            }
            // The count query copies only the filtering fields of QueryArgs, not the range.
            var queryArgs = new CleanerItemsQuerySubcategoryItemsCountArgs
            {
                Category = QueryArgs.Category,
                Subcategory = QueryArgs.Subcategory,
                SearchColumn = QueryArgs.SearchColumn,
                SearchQuery = QueryArgs.SearchQuery,
            };

            return ItemsProvider.FetchCount(queryArgs);
        }

        public delegate void PageLoad();
        public delegate void PagePopulate(List<int> loadedPages);
        /// <summary>
        /// Raised once for each page evicted because more than MaxCountPage were held.
        /// </summary>
        public event PageLoad OnPageLoad;
        /// <summary>
        /// Raised after each PopulatePage call, with the keys of all populated pages.
        /// </summary>
        public event PagePopulate OnPagePopulate;
    }
}
