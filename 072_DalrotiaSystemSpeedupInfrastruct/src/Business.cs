/*
 * Keys for a business entity's indexed table: one slot holds the wrapped record object, the other
 * its entity state.
 */
#region Using Directives

using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Data;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Common.Library;

#endregion

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Business
{
    public enum Business
    {
        Poco,
        State
    }
}
