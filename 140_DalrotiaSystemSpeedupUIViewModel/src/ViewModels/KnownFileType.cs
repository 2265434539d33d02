using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using System.Collections;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels
{
    /// <summary>
    /// Maps each file category to its icon glyph, display title and footer description; all three
    /// switches must cover the same categories.
    /// </summary>
    public static class KnownFileType
    {
        /// <summary>
        /// Get Font Icon for each category
        /// </summary>
        public static string GetIcon(KnownFileTypes type)
        {

            switch (type)
            {
                case KnownFileTypes.Graphics: return "\uE02E";
                case KnownFileTypes.Audio: return "\uE020";
                case KnownFileTypes.Document: return "\uE013";
                case KnownFileTypes.Video: return "\uE017";
                case KnownFileTypes.Archive: return "\uE311";
                case KnownFileTypes.Other: return "\uE016";
                // An unlisted category gets a plain dot rather than an empty glyph, so the icon
                // slot is never blank.
                default: return ".";
            }
        }

        /// <summary>
        /// Get Title for each category (Friendly Name)
        /// </summary>
        public static string GetTitle(KnownFileTypes type)
        {

            switch (type)
            {
                case KnownFileTypes.Graphics: return Localization.FileTypeGraphics;
                case KnownFileTypes.Audio: return Localization.FileTypeAudio;
                case KnownFileTypes.Document: return Localization.FileTypeDocument;
                case KnownFileTypes.Video: return Localization.FileTypeVideo;
                case KnownFileTypes.Archive: return Localization.FileTypeArchive;
                case KnownFileTypes.Other: return Localization.FileTypeOther;
                // Anything outside the six categories is treated as the combined "all" entry for
                // the title.
                default: return Localization.All;
            }
        }

        /// <summary>
        /// Get Description of type X.
        /// It is used as footer under Title
        /// </summary>
        public static string GetDescription(KnownFileTypes type)
        {
            switch (type)
            {
                case KnownFileTypes.Graphics: return Localization.FileTypeGraphicsDesc;
                case KnownFileTypes.Audio: return Localization.FileTypeAudioDesc;
                case KnownFileTypes.Document: return Localization.FileTypeDocumentDesc;
                case KnownFileTypes.Video: return Localization.FileTypeVideoDesc;
                case KnownFileTypes.Archive: return Localization.FileTypeArchiveDesc;
                case KnownFileTypes.Other: return Localization.FileTypeOtherDesc;
                // Unlike the title, the description for an unlisted category falls back to the
                // "other" text.
                default: return Localization.FileTypeOtherDesc;
            }
        }

        /// <summary>
        /// Used to convert Array to IEnumerator so that we can user one method for both. This is an extension method defined on Array class
        /// </summary>
        public static IEnumerable<object> Enumerate(this System.Array array)
        {
            // Lazy: elements are produced only as the caller iterates, and value-type elements
            // come back boxed as object.
            foreach (var element in array)
            {
                yield return element;
            }
        }
    }
}
