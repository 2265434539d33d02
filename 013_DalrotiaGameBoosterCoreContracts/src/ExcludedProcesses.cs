/*
 * Wraps the list of excluded processes. Add and Remove go straight to Items, while Contains
 * matches by process name only.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.GameBooster.Core.Contracts
{
    public class ExcludedProcesses
    {
        public ExcludedProcesses()
        {
            Items = new List<ProcessInfo>();
        }

        public List<ProcessInfo> Items { get; set; }

        public void Add(ProcessInfo p)
        {
            Items.Add(p);
        }
        public bool Remove(ProcessInfo p)
        {
            // ProcessInfo doesn't override Equals, so this removes only the same instance, not an
            // equal-looking copy.
            return Items.Remove(p);
        }

        public bool Contains(string p)
        {
            // Ordinal, case-sensitive name match. It ignores CommandLine and the flags that
            // ProcessInfoComparer also checks.
            return Items.Any(i => i.Name == p);
        }
    }
}
