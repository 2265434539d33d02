/*
 * Windows releases from XP as 0 up to Win10 as 5, with Unknown set apart at 100.
 */
namespace Dalrotia.GameBooster.Core.CommonUtils
{
	public enum WinVersion
	{
		XP,
		Vista,
		Win7,
		Win8,
		Win81,
		Win10,
		Unknown = 100
	}
}
