/*
 * Kinds of prerequisite the service host distinguishes.
 */
namespace Dalrotia.OE.ServiceHost
{
	public enum PrerequisiteType
	{
		/// <summary>
		/// Being first, Unknown has value 0, the default of an unset field.
		/// </summary>
		Unknown,
		DotNet
	}
}
