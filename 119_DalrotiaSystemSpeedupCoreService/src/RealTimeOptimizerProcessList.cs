/*
 * Response returning a list of named process entries with icon bytes, where entries are compared
 * by name only.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class RealTimeOptimizerProcessListResponse : DefaultResponse
    {
        public List<RealTimeOptimizerSettingsListItem> List { get; set; }
    }

    [Serializable]
    public class RealTimeOptimizerSettingsListItem : IEquatable<RealTimeOptimizerSettingsListItem>
    {
        public string Name { get; set; }
        /// <summary>
        /// The empty-array default is overwritten by the constructor, so Icon holds whatever icon
        /// argument the caller passes.
        /// </summary>
        public byte[] Icon { get; set; } = new byte[0];

        public RealTimeOptimizerSettingsListItem(string name, byte[] icon)
        {
            Name = name;
            Icon = icon;
        }

        /// <summary>
        /// Equal when the Name strings match with ordinal, case-sensitive comparison; Icon bytes
        /// are ignored, so two entries with one name and different icons count as equal.
        /// </summary>
        public bool Equals(RealTimeOptimizerSettingsListItem other)
        {
            // only compare by name
            if (Name == other.Name)
            {
                return true;
            }

            return false;
        }
    }
}
