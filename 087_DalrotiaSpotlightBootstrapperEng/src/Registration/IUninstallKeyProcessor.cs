using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using System;
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Registration
{
	/// <summary>
	/// Process uninstall keys
	/// </summary>
	public interface IUninstallKeyProcessor
	{	
		/// <summary>
		/// Traverses the uninstall keys and calls the success action for all that match the detection condition
		/// </summary>
		/// <typeparam name="T">Any type</typeparam>
		/// <param name="info">Describes the keys to search in and patterns for matching</param>
		/// <param name="success">The action to be called on all the keys that pass matching criteria</param>
		void Process<T>(UninstallKeyDetectionInfo info, Func<IRegistrySubKey, IRegistryOperations, T> success);

		/// <summary>
		/// Selects all uninstall keys that match the detection condition
		/// </summary>
		/// <typeparam name="T">Any type</typeparam>
		/// <param name="info">Describes the keys to search in and patterns for matching</param>
		/// <param name="success">The action to be called on all the keys that pass matching criteria</param>
		/// <returns>Value returned by delegate</returns>
		IEnumerable<T> Select<T>(UninstallKeyDetectionInfo info, Func<IRegistrySubKey, IRegistryOperations, T> success);
	}
}
