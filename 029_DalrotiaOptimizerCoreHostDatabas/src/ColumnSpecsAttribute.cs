// The attribute the table layouts mark their columns with (declared nowhere in the first commit).
using System;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ColumnSpecsAttribute : Attribute
    {
        public ColumnSpecsAttribute(DatabaseDataType type) { Type = type; }

        public DatabaseDataType Type { get; }
    }
}

// Namespace the cleaner database imports; its types were never part of the first commit.
namespace Dalrotia.Optimizer.Core.Common.Library.Cleaners { }
