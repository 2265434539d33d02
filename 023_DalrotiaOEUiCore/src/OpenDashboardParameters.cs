/*
 * Carries named string values (section, service, slider, lightbox, target, window id) plus a
 * string-to-string dictionary of extra parameters; nothing here sets defaults or checks values, so
 * unset members stay null.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.UiCore
{
    public class OpenDashboardParameters
    {
        public string Section
        {
            get; set;
        }

        public string Service
        {
            get; set;
        }

        public string Slider
        {
            get; set;
        }

        public string Lightbox
        {
            get; set;
        }

        public Dictionary<string, string> ExtraParams
        {
            get; set;
        }

        public string Target
        {
            get; set;
        }

        public string WindowId
        {
            get; set;
        }
    }
}
