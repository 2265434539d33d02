/*
 * Pairs an application's name with the list of its process names.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    using System.Collections.Generic;

    public class OpenApplication
    {
        public string Name { get; set; }
        public List<string> ProcessName { get; set; }
    }
}
