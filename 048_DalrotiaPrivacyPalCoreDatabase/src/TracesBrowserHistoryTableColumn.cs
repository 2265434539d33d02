/*
 * Names seven browser history trace fields as integers zero to six, matching the browser cookie
 * enum member for member.
 */
namespace Dalrotia.PrivacyPal.Core.Database
{
#region Data_Acces_Library

	public enum TracesBrowserHistoryTableColumn
	{
		Format = 0,
		FileName = 1,
		Path = 2,
		Query = 3,
		Size = 4,
		TreatAsFile = 5,
		Value = 6
	}

#endregion
}
