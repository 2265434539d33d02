using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using System;
using System.IO;


namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	/// <summary>
	/// Creates a new instance of <see cref="InstallationContext"/>.
	/// </summary>
	public interface IInstallationContextFactory
	{
		/// <summary>
		/// Creates a new instance of the class on successful verification of specified package.
		/// </summary>
		/// <param name="package">Contains information for processed package</param>
		/// <param name="file">Contains information for the package temp file</param>
		/// <param name="onContextCreated">Occurs when context instance is created. Returns the created context.</param>
		/// <param name="onError">Occurs when there is an issue or exception during context creation.</param>
		void Create(ApplicationPackageInfo package, FileInfo file,
			Action<InstallationContext> onContextCreated, Action onError);
	}
}
