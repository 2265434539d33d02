using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.Optimizer.Core.Services.Interface;
using Newtonsoft.Json;

namespace Dalrotia.Optimizer.Core.Services
{
	/// <summary>
	/// Represents some available PowerScheme - Windows or defined
	/// </summary>
	public class PowerSchemeList
	{
		/// <summary>
		/// Constructor, assigns SchemeList to null
		/// </summary>
		public PowerSchemeList()
		{
			SchemeList = null;
		}

		/// <summary>
		/// Constructor, assigns SchemeList to null (initializeList = false) or created new instance
		/// </summary>
		public PowerSchemeList(bool initializeList)
		{
			// Allows SchemeList to stay null. Readers must check for null before iterating.
			if (initializeList)
				SchemeList = new List<PowerScheme>();
			else
				SchemeList = null;
		}

		/// <summary>
		/// Contains a list of scheme
		/// </summary>
		public List<PowerScheme> SchemeList { get; set; }
	}

	/// <summary>
	/// Item defining one scheme - Windows or defined one
	/// </summary>
	public class PowerScheme
	{
		/// <summary>
		/// A guid identifying the scheme
		/// </summary>
		public string Guid;

		/// <summary>
		/// A friendly human readable name of the scheme
		/// </summary>
		public string FriendlyName;
	}
}

namespace Dalrotia.Optimizer.Core.Services
{
	[Serializable]
	public class PowerSchemesListResponse: DefaultResponse
	{
		public PowerSchemesListResponse()
		{
			// An empty but non-null scheme list, with Response left as Ok.
			PowerSchemeList = new Dalrotia.Optimizer.Core.Services.PowerSchemeList(true);
		}

		public PowerSchemesListResponse(string schemesList)
		{
			// A null or empty string leaves Response as Ok with an empty list. Only parsed input
			// marks the response Finished.
			if (!string.IsNullOrEmpty(schemesList))
			{
				// The JSON text "null" makes this property null, so readers still need a null
				// check.
				PowerSchemeList = JsonConvert.DeserializeObject<Dalrotia.Optimizer.Core.Services.PowerSchemeList>(schemesList);
				this.Response = EResponse.Finished;
			}
			else
				PowerSchemeList = new Dalrotia.Optimizer.Core.Services.PowerSchemeList(true);
		}

		public Dalrotia.Optimizer.Core.Services.PowerSchemeList PowerSchemeList { set; get; }
	}
}
