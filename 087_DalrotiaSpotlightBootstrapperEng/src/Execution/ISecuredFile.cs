using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// Runs an action while the file of a run context is secured.
	/// </summary>
	public interface ISecuredFile
	{
		/// <summary>
		/// Runs <paramref name="action"/> on the secured file.
		/// </summary>
		/// <param name="context">Describes the file.</param>
		/// <param name="action">The action to run.</param>
		/// <returns>Whether the action was run.</returns>
		bool Run(IRunContext context, Action action);
	}
}
