/*
 * Names an application and lists the process names that belong to it.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
    using System.Collections.Generic;

    public class OpenApplication
    {
        public string Name { get; set; }

        public List<string> ProcessName { get; set; }
    }
}
