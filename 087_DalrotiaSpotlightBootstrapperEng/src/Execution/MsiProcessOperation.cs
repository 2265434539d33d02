namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// Operation performed by an Msi process.
	/// </summary>
	public enum MsiProcessOperation
	{
		/// <summary>
		/// The numeric values are explicit, so reordering the members does not change stored or
		/// compared values.
		/// </summary>
		Install = 0,
		Uninstall = 1
	}
}
