/*
 * Reads and replaces the document and image extension lists for the desktop cleaner by mapping
 * each DesktopCleanerExtension value to the matching static list on DesktopCleanerFileTypes.
 * Because those lists and the SupportCustomTypes flag are static, every instance of this backend
 * shares the same state.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.DesktopCleaner;
using System.Collections.Generic;



namespace Dalrotia.SystemSpeedup.Core.Host.Services {


    public class DesktopCleanerBackend : IDesktopCleanerBackend {

        public DesktopCleanerBackend() {
            // Sets a static flag, so this affects all code that uses DesktopCleanerFileTypes, not
            // only this instance.
            DesktopCleanerFileTypes.SupportCustomTypes = true;
        }


        public List<string> GetExtensions(DesktopCleanerExtension extension) {
            switch (extension) {
                case DesktopCleanerExtension.Documents:
                    return DesktopCleanerFileTypes.Documents;
                case DesktopCleanerExtension.Images:
                    return DesktopCleanerFileTypes.Images;
            }
            // Any category other than Documents or Images yields null, so callers must handle a
            // null list.
            return null;
        }

        /// <summary>
        /// Any category other than Documents or Images falls through the switch and changes
        /// nothing.
        /// </summary>
        public void SetExtensions(DesktopCleanerExtension extension, List<string> items) {
            switch (extension) {
                case DesktopCleanerExtension.Documents:
                    DesktopCleanerFileTypes.Documents = items;
                    break;
                case DesktopCleanerExtension.Images:
                    DesktopCleanerFileTypes.Images = items;
                    break;
            }
        }
    }



}
