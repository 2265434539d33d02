/*
 * Names the four application usage trace fields as fixed integers zero through three.
 */
namespace Dalrotia.PrivacyPal.Core.Database
{
#region Data_Acces_Library

	public enum TracesApplicationUsageTableColumn
	{
		Format = 0,
		Location = 1,
		Value = 2,
		Scanner = 3
	}

#endregion
}
