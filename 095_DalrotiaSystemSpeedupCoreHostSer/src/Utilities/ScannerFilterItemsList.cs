/*
 * Keeps cleaner items in insertion order for walking with one shared cursor: GetFirstItem rewinds
 * it to the start, then each GetNextItem moves it forward, and both return null when nothing
 * remains.
 */
using System.Collections.Generic;
using System.Linq;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class ScannerFilterItemsList : IFilterItemsList
    {
        private readonly List<ICleanerItem> _items = new List<ICleanerItem>();
        private int _index;

        public void AddItem(ICleanerItem item)
        {
            _items.Add(item);
        }

        public ICleanerItem GetFirstItem()
        {
            _index = 0;
            if (_items.Any() == false)
            {
                return null;
            }
            return _items.First();
        }

        public ICleanerItem GetNextItem()
        {
            // Example with three items: index 2 is the last, so 2 < 2 fails and null is returned.
            if (_index < _items.Count - 1)
            {
                return _items[++_index];
            }

            return null;
        }
    }
}
