/*
 * Lists four access levels: Read, ReadWrite, Delete and All.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry.Native
{
	public enum AccessPermissions
	{
		Read,

		ReadWrite,

		Delete,

		All
	}
}
