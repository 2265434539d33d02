/*
 * An internal class with no members, so it neither sends requests nor raises events.
 */
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.Client.Communication
{
    internal class DefragmenterService
    {
    }
}
