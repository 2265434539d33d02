/*
 * Names five chat log trace fields as integers, with Path at zero and Query at four.
 */
using System;


namespace Dalrotia.PrivacyPal.Core.Database
{
#region Data_Acces_Library

	public enum TracesChatLogsTableColumn
	{
		Path = 0,
		FileName = 1,
		DisplayName = 2,
		Type = 3,
		Query = 4
	}

#endregion
}
