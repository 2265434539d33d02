// Replacement for the DryIoc library: callers that import only the DryIoc namespace use [ExportEx] from it.
using System;

namespace DryIoc
{
    public class ExportExAttribute : DryIocAttributes.ExportExAttribute
    {
        public ExportExAttribute(Type contractType) : base(contractType) { }
    }
}
