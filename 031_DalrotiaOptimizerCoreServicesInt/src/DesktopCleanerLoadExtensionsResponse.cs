using System;
using System.Collections.Generic;

using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	/// <summary>
	/// Represents the result of a call to DesktopCleanerLoadExtensions
	/// </summary>
	[Serializable]
	public class DesktopCleanerLoadExtensionsResponse: DefaultResponse
	{
        /// <summary>
        /// List of database files extensions.
        /// </summary>
	    public List<string> Extensions { set; get; }
	}
}
