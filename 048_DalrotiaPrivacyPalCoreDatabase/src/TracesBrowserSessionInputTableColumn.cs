/*
 * Names six browser session input trace fields as fixed integers zero through five.
 */
namespace Dalrotia.PrivacyPal.Core.Database
{
#region Data_Acces_Library

	public enum TracesBrowserSessionInputTableColumn
	{
		Format = 0,
		Location = 1,
		Attributes = 2,
		Query = 3,
		Value = 4,
		Flag = 5
	}

#endregion
}
