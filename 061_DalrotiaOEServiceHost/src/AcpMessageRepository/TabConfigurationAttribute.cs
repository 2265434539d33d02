/*
 * Per-tab display settings on TabType members, read by UiTabDataFactory when it builds a tab
 * resource.
 */
using System;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public class TabConfigurationAttribute : Attribute
    {
        public string DisplayTextId { get; set; }

        public string Icon { get; set; }

        public string ActionParameter { get; set; }

        public int Order { get; set; }
    }
}
