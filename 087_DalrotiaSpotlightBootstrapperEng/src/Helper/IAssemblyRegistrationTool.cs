namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Registry COM assemblies
	/// </summary>
	public interface IAssemblyRegistrationTool
	{
		/// <summary>
		/// Unregisters a given assembly.
		/// </summary>
		/// <param name="assemblyPath">Path to assembly to unregistered.</param>
		/// <returns>True when succeeds.</returns>
		bool Unregister(string assemblyPath);
	}
}
