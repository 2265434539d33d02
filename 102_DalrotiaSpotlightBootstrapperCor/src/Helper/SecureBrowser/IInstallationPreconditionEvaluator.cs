/*
 * Declares the contract for checking whether every installation precondition holds.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser
{
	public interface IInstallationPreconditionEvaluator
	{
		#region Methods

		bool AreAllConditionsMet();

		#endregion
	}
}
