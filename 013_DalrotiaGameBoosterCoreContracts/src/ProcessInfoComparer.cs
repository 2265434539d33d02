/*
 * Equality over every ProcessInfo field except Id, with ordinal, case-sensitive string checks.
 */
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Contracts
{
    public class ProcessInfoComparer : IEqualityComparer<ProcessInfo>
    {
        public bool Equals(ProcessInfo x, ProcessInfo y)
        {
            return string.Equals(x.Name, y.Name) && string.Equals(x.CommandLine, y.CommandLine) && x.IsContextAdmin.Equals(y.IsContextAdmin) &&
                   x.IsHidden.Equals(y.IsHidden);
        }

        public int GetHashCode(ProcessInfo obj)
        {
            // Joins Name, CommandLine and both booleans, written as "True" or "False", into one
            // string. Null strings join as empty, so this never throws.
            return (obj.Name + obj.CommandLine + obj.IsHidden + obj.IsContextAdmin).GetHashCode();
        }
    }
}
