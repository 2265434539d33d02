/*
 * Parses one boot optimizer exclusion from a semicolon-separated string of group id, title,
 * location and optional item; the string constructor applies the defaults first, then Load
 * overwrites them.
 */
using System;
using System.Linq;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class BootOptimizerExclusionEntry
    {
        public int GroupId { get; set; }

        public string Title { get; set; }

        public string Location { get; set; }

        public string Item { get; set; }

        public int Version { get; set; }

        public BootOptimizerExclusionEntry()
        {
            GroupId = -1;

            Title = string.Empty;
            Location = string.Empty;
            Item = string.Empty;

            Version = 1;
        }

        public BootOptimizerExclusionEntry(string data) : this()
        {
            Load(data);
        }

        public void Load(string data)
        {
            if (!string.IsNullOrWhiteSpace(data))
            {
                var splitData = data.Split(';');
                // With fewer than three fields nothing changes; "5;Foo;C:\App;Bar" yields GroupId
                // 5, lowercase title, location and item, and Version 2, while fields past the
                // fourth are ignored.
                if (splitData.Count() >= 3)
                {
                    // A non-numeric first field makes Convert.ToInt32 throw before any field is
                    // set.
                    GroupId = Convert.ToInt32(splitData[0]);
                    Title = splitData[1].ToLowerInvariant();
                    Location = splitData[2].ToLowerInvariant();
                    if (splitData.Count() >= 4)
                    {
                        Version = 2;
                        Item = splitData[3].ToLowerInvariant();
                    }
                }
            }
        }
    }
}
