/*
 * Groups the RAM-disk argument classes as nested types; IRamDiskService reaches them through a
 * using static directive.
 */
using System;
using Dalrotia.GameBooster.Core.Contracts;

namespace Dalrotia.GameBooster.Core.Contracts
{
    public class RamDiskArgs
    {
        [Serializable]
        public class CreateRamDiskArgs
        {
            public Game Game { get; set; }

        }

        [Serializable]
        public class RemoveRamDiskArgs
        {
            public RemoveRamDiskArgs()
            {
                // Both save flags start true and DeleteImageFile starts false, so a new instance
                // asks to save to both places and to keep the image file.
                SaveChangesToOriginalFolder = true;
                SaveChangesToImage = true;
            }

            public bool DeleteImageFile { get; set; }
            public bool SaveChangesToImage { get; set; }
            public bool SaveChangesToOriginalFolder { get; set; }
            public Game Game { get; set; }
        }

        [Serializable]
        public class DeleteImageFileArgs
        {
            /// <summary>
            /// Identifies the image by an alias string instead of a Game.
            /// </summary>
            public string Alias { get; set; }
        }

        [Serializable]
        public class SelectedGameArgs
        {
            public Game Game { get; set; }
        }

    }
}
