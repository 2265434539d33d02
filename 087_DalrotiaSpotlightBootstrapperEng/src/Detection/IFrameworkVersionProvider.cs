using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
	/// <summary>
	/// Provides the installed framework version.
	/// </summary>
	public interface IFrameworkVersionProvider
	{
		/// <summary>
		/// Gets the installed version.
		/// </summary>
		Version GetInstalledVersion();
	}
}
