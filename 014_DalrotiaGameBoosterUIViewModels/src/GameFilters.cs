/*
 * Holds the list of filter labels, which starts with two fixed entries and can be read or replaced
 * as a whole.
 */
using System.Collections.Generic;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    public class GameFilters
    {
        private List<string> _items = new List<string>()
        {
            "All Items",
            "LastPlayed"
        };

        public List<string> Items
        {
            get { return _items; }
            set { _items = value; }
        }
    }
}
