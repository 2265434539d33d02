/*
 * Names the eight browser cache trace fields, from FileName through KeepNotExisting, as integers
 * zero to seven.
 */
namespace Dalrotia.PrivacyPal.Core.Database
{
#region Data_Acces_Library

	public enum TracesBrowserCacheTableColumn
	{
		FileName = 0,
		Path = 1,
		Attributes = 2,
		Size = 3,
		Created = 4,
		Modified = 5,
		Accessed = 6,
		KeepNotExisting = 7
	}

#endregion
}
