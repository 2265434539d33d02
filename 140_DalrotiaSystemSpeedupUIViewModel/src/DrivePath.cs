/*
 * Parses a delimited disk description into a DrivePath with the disk's name, size and Partition
 * values. DrivePath.Parse validates the outer bracketed layout, splits the fourth field into
 * partition records and passes each one to Partition.Parse, which reads the fields by position.
 * Drive-letter and system-drive checks are delegated to FolderItem's static helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    struct Partition
    {
        private const string Separator = "~/~";

        public string RawPath { get; set; }

        public long Size { get; set; }

        public string Name { get; set; }

        public bool isHidden { get; set; }

        public string Format { get; set; }

        public char DriveLetter { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Placeholder for a disk that lists no partitions. It is the only place here that sets
        /// isHidden, and it has no letter, path or size.
        /// </summary>
        public static Partition Unknown
        {
            get
            {
                return new Partition() { Name = Resources.Text.Localization.STR_UNKNOWN, isHidden = true };
            }
        }

        /// <summary>
        /// Needs at least four "~/~"-separated fields: letter, name, format, size. A first field of
        /// "D" or "D:\" gives 'D' and Path "D:\". Anything else gives '\0' and an empty Path, and a
        /// size that isn't a number becomes 0.
        /// </summary>
        public static Partition Parse(string partition)
        {
            var driveParts = partition.Split(new[] { Separator }, StringSplitOptions.None);
            char letter = FolderItem.IsValidDriveLetter(driveParts[0]) ? driveParts[0][0] : '\0';
            string name = driveParts[1];
            string format = driveParts[2];
            long size = long.TryParse(driveParts[3], out var result) ? result : 0;
            string path = letter == '\0' ? string.Empty : $"{letter}:\\";

            return new Partition()
            {
                RawPath = partition,
                Name = name,
                DriveLetter = letter,
                Format = format,
                Size = size,
                Path = path
            };
        }

        public bool IsValidDriveLetter()
        {
            return FolderItem.IsValidDriveLetter(DriveLetter.ToString());
        }

        public bool IsSystemDrive(bool enableSystemDrive)
        {
            return FolderItem.IsSystemDrive(DriveLetter, enableSystemDrive);
        }
    }

    struct DrivePath
    {
        public const string PartitionSeparator = "~|~";

        public IEnumerable<Partition> Partitions { get; set; }

        public long Size { get; set; }

        public string Name { get; set; }

        public static DrivePath? Parse(string path)
        {
            // Splitting on ">;<" and trimming angle brackets turns "<A>;<B>;<C>;<D>" into A, B, C,
            // D. Text that doesn't start with "<" or doesn't yield exactly four pieces gives null.
            var parts = path.Split(new[] { ">;<" }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim('<', '>')).ToArray();
            if (!path.StartsWith("<") || parts.Length != 4)
            {
                return null;
            }

            Partition[] partitions = parts[3].Split(new[] { PartitionSeparator }, StringSplitOptions.None).Where(d => !string.IsNullOrWhiteSpace(d)).Select(d => Partition.Parse(d)).ToArray();
            // Blank entries between "~|~" separators are dropped before this check, so an empty
            // list becomes a single Partition.Unknown.
            if (!partitions.Any())
            {
                partitions = new[] { Partition.Unknown };
            }

            // Unlike partition sizes, the disk size must be numeric, because long.Parse throws
            // otherwise.
            long size = long.Parse(parts[1]);
            return new DrivePath()
            {
                Partitions = partitions,
                Name = parts[0],
                Size = size,
            };
        }
    }
}
