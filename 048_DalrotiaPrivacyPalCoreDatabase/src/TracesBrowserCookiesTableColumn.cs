/*
 * Names seven browser cookie trace fields as integers zero to six, with the same names and values
 * as the browser history enum.
 */
namespace Dalrotia.PrivacyPal.Core.Database
{
#region Data_Acces_Library

	public enum TracesBrowserCookiesTableColumn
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
