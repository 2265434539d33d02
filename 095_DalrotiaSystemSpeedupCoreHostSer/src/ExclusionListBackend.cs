/*
 * Wraps one ExclusionList instance owned by this backend and passes each get, save and
 * range-delete call straight through to it, along with its Processing flag.
 */
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Host.Domain.Business;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services {
    class ExclusionListBackend : IExclusionListBackend {
        private readonly ExclusionList _exclusionList = new ExclusionList();

        public bool Processing {
            get {
                return _exclusionList.Processing;
            }
        }

        public ExclusionListResponse Get(ExclusionType exclusionType, int sessionId) {
            // C# evaluates arguments left to right, so the Processing value is read before Get
            // runs and reflects the state at the start of the fetch.
            return new ExclusionListResponse(_exclusionList.Processing, _exclusionList.Get(exclusionType, sessionId));
        }

        public bool Save(ExclusionType exclusionType, IEnumerable<string> list) {
            // The boolean comes from ExclusionList unchanged.
            return _exclusionList.Save(exclusionType, list);
        }

        public bool DeleteRange(ExclusionType exclusionType, IEnumerable<string> list) {
            return _exclusionList.DeleteRange(exclusionType, list);
        }
    }
}
