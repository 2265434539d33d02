/*
 * Accumulates scan findings into totals, per-category subcategory groups and a pending list of
 * item details. Update records one item in all three. BuildOverviewResponse reports the cumulative
 * groups, while BuildItemsResponse hands out and empties the pending list, and Reset clears
 * everything. The class has no locking of its own; ScannerServiceBase locks the instance around
 * Reset and both builders.
 */
#region

using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    internal class SubcategoryInfo
    {
        public SubcategoryInfo()
        {
            Name = "Unknown";
            Items = 0;
            Size = 0;
            Active = true;
        }

        public string Name { get; set; }
        public int Items { get; set; }
        public long Size { get; set; }
        public bool Active { get; set; }
    }

    public class ScannerStatistics
    {
        private readonly Dictionary<string, List<SubcategoryInfo>> categories = new Dictionary<string, List<SubcategoryInfo>>();
        private int count = 0;
        private List<ScannerDisplayItemDetailResponse> items = new List<ScannerDisplayItemDetailResponse>();

        private long size = 0;

        public int Count
        {
            get { return count; }
        }

        public long Size
        {
            get { return size; }
        }

        public void Reset()
        {
            count = 0;
            size = 0;
            categories.Clear();
            items.Clear();
        }

        public void Update(ScannerDisplayItemDetailResponse details)
        {
            // Ids run 0, 1, 2 and so on from the last Reset, since Count is read before count is
            // incremented.
            details.Id = Count;

            items.Add(details);

            // Categories are grouped by exact dictionary key, while subcategories within one
            // category match ignoring case. For example, (Temp, Logs, 10) then (Temp, logs, 5)
            // give one Logs entry with 2 items and size 15.
            if (!categories.ContainsKey((string) details.Category))
            {
                categories.Add((string) details.Category, new List<SubcategoryInfo>());
            }

            List<SubcategoryInfo> buffer = categories[(string) details.Category];
            SubcategoryInfo info =
                buffer.Find(e => e.Name.Equals((string) details.Subcategory, StringComparison.CurrentCultureIgnoreCase));
            if (info == null)
            {
                // A new subcategory starts from zero counts, and its Name replaces the
                // constructor's Unknown.
                info = new SubcategoryInfo {Name = (string) details.Subcategory};
                buffer.Add(info);
            }
            info.Items++;
            info.Size += details.Size;

            ++count;
            size += details.Size;
        }

        public List<ScannerDisplayOverviewResponse> BuildOverviewResponse()
        {
            var overview = new List<ScannerDisplayOverviewResponse>();
            foreach (var pair in categories)
            {
                foreach (var subInfo in pair.Value)
                {
                    overview.Add(new ScannerDisplayOverviewResponse
                                     {Category = pair.Key, Subcategory = subInfo.Name, ItemCount = subInfo.Items, ItemSize = subInfo.Size});
                }
            }
            return overview;
        }

        public List<ScannerDisplayItemDetailResponse> BuildItemsResponse()
        {
            // The copy is returned and the original emptied, so each item is delivered once; every
            // returned item is marked Checked.
            var dupe = new List<ScannerDisplayItemDetailResponse>(items);
            items.Clear();
            foreach (var item in dupe)
            {
                item.Size = item.Size;
                item.Checked = true;
            }
            return dupe;
        }
    }
}
