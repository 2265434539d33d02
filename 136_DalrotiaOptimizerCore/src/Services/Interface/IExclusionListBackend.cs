/*
 * Gets, saves or deletes exclusion strings grouped by exclusion type; only reading takes a session
 * id, and Processing is a read-only bool.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IExclusionListBackend
    {
        bool                    Processing { get; }

        List<string>            Get( ExclusionType exclusionType, int sessionId );
        bool                    Save( ExclusionType exclusionType, IEnumerable<string> list ); 
        bool                    DeleteRange( ExclusionType exclusionType, IEnumerable<string> list );
    }
}
