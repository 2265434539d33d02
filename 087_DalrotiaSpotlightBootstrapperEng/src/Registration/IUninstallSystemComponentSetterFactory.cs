/*
 * Builds an IUninstallSystemComponentSetter bound to the uninstall keys that an
 * UninstallKeyDetectionInfo describes by hive, product code pattern and value condition.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Registration
{
	/// <summary>
	/// Creates an IUninstallSystemComponentSetter
	/// </summary>
	public interface IUninstallSystemComponentSetterFactory
	{
		IUninstallSystemComponentSetter Create(UninstallKeyDetectionInfo detectionInfo);
	}
}
