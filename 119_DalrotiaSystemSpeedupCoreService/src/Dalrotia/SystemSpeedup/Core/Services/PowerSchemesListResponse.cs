using System;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Newtonsoft.Json;

namespace Dalrotia.SystemSpeedup.Core.Services
{
    [Serializable]
    /// <summary>
    /// Response containing the PowerSchemeList object.
    /// </summary>
    public class PowerSchemesListResponse : DefaultResponse
    {
        /// <summary>
        /// Starts with an empty list so callers can add schemes without a null check.
        /// </summary>
        public PowerSchemesListResponse()
        {
            this.PowerSchemeList = new PowerSchemeList(true);
        }
        /// <summary>
        /// Builds the response from serialized scheme list text; empty or null input yields an
        /// empty list.
        /// </summary>
        public PowerSchemesListResponse(string schemesList)
        {
            if (!string.IsNullOrEmpty(schemesList))
            {
                // JSON with no SchemeList member leaves the list null, because the parameterless
                // PowerSchemeList constructor sets null.
                this.PowerSchemeList = JsonConvert.DeserializeObject<PowerSchemeList>(schemesList);
                // Response is marked finished only when text was given; empty input keeps the
                // inherited default.
                this.Response = EResponse.Finished;
            }
            else
                this.PowerSchemeList = new PowerSchemeList(true);
            
        }
        /// <summary>
        /// Gets or sets the powerschemelist.
        /// PowerSchemeList.SchemeList is list of of all the powerschemes available.
        /// </summary>
        public PowerSchemeList PowerSchemeList { get; set; }
    }
}
