/*
 * Reads a session's exclusion list of a given type, saves or deletes entries by type with success
 * flags, and exposes a read-only Processing flag.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IExclusionListBackend
    {
        bool Processing { get; }

        ExclusionListResponse Get(ExclusionType exclusionType, int sessionId);
        bool Save(ExclusionType exclusionType, IEnumerable<string> list);
        bool DeleteRange(ExclusionType exclusionType, IEnumerable<string> list);
    }
}
