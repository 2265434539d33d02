/*
 * Request and response types for reading and replacing exclusion lists. Get names a type and a
 * session, set sends a type with its strings, and the response returns strings plus Result and
 * Processing flags. Both requests default ExclusionType to File when built without arguments. The
 * list-taking constructors copy entries into a fresh List, so adding to or removing from the
 * caller's collection afterwards does not change the message.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class GetExclusionListRequest : DefaultArgs
    {
        public GetExclusionListRequest() : base()
        {
            ExclusionType = ExclusionType.File;
            // simulate a fake sessionId at instantiation
            // the only way for this one to be left unchanged in server
            //  is if GetExclusionListCommand is not associated with an incoming request
            SessionId = -1;
        }
        public ExclusionType ExclusionType { get; set;  }
        public int SessionId { get; set; }
    }

    [System.Serializable]
    public class SetExclusionListRequest : DefaultArgs
    {
        public SetExclusionListRequest() : base()
        {
            ExclusionType = ExclusionType.File;
            List = new List<string>();
        }

        /// <summary>
        /// List is assigned before the loop; a null list throws at the foreach.
        /// </summary>
        public SetExclusionListRequest(ExclusionType exclusionType, IEnumerable<string> list) : base()
        {
            ExclusionType = exclusionType;
            List = new List<string>();
            foreach (string item in list)
            {
                List.Add(item);
            }
        }

        public ExclusionType ExclusionType { get; set;  }
        public List<string> List { get; set; }
    }

    [System.Serializable]
    public class ExclusionListResponse : DefaultResponse
    {
        public ExclusionListResponse() : base()
        {
            // Result false marks a response built without data; only the list-taking constructor
            // sets it true.
            Result = false;
            Processing = false;
            List = new List<string>();
        }

        public ExclusionListResponse(bool processing, IEnumerable<string> list) : base()
        {
            Result = true; 
            Processing = processing;
            List = new List<string>();
            foreach (string item in list)
            {
                List.Add(item);
            }
        }

        public bool Result { get; set; }
        public bool Processing { get; set; }
        public List<string> List { get; set; }
    }
}
