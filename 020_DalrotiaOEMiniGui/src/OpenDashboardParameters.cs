/*
 * A plain property bag with no logic or defaults. Every value is a settable string except
 * ExtraParams, a string-to-string dictionary that starts null.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.MiniGui
{
    public class OpenDashboardParameters
    {
        public string Section { get; set; }
        public string Service { get; set; }
        public string Slider { get; set; }
        public string Lightbox { get; set; }
        public Dictionary<string, string> ExtraParams { get; set; }
        public string Target { get; set; }
       
        public string WindowId { get; set; }
    }
}
