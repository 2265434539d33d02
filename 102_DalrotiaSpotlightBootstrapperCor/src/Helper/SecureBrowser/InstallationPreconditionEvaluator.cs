/*
 * Evaluates all injected installation preconditions once, under a lock, and caches the combined
 * result for every later call.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser
{
	using System.Linq;
	using DryIocAttributes;
	using JetBrains.Annotations;

	[ExportEx(typeof(IInstallationPreconditionEvaluator)), UsedImplicitly]
	internal class InstallationPreconditionEvaluator : IInstallationPreconditionEvaluator
	{
		#region Fields

		private readonly IInstallationPrecondition[] _preconditions;
		/// <summary>
		/// Null until the first evaluation, then holds the cached result, so the preconditions are
		/// checked at most once per instance.
		/// </summary>
		private bool? _areAllConditionsMet;
		private readonly object _areAllConditionsMetLockObject = new object();

		#endregion

		#region Constructor(s)

		public InstallationPreconditionEvaluator(IInstallationPrecondition[] preconditions)
		{
			this._preconditions = preconditions;
		}

		#endregion

		#region Methods

		public bool AreAllConditionsMet()
		{
			lock (this._areAllConditionsMetLockObject)
			{
				if (!this._areAllConditionsMet.HasValue)
				{
					// All stops at the first unmet precondition and returns true for an empty
					// array.
					this._areAllConditionsMet = this._preconditions.All(c => c.IsMet());
				}

				return this._areAllConditionsMet.Value;
			}
		}

		#endregion
	}
}
