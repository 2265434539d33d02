/*
 * Applies scheduled-task rules through ISchedulerBackend and keeps each part's value as the text
 * Enabled or Disabled. Turning a rule on or off enables the task when the target value reads as
 * true and disables it otherwise.
 */
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Infrastructure.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.PrivacyProfile
{
	public class SchedulerTuningData : TuningData
	{
		private readonly ISchedulerBackend _backend;

		public SchedulerTuningData(IUnityContainer container) : base(container)
		{
			RuleType = TuningRuleType.Scheduler;
			_backend = container.Resolve<ISchedulerBackend>();
		}

		/// <summary>
		/// A task that does not exist counts as success, so missing tasks do not fail the rule.
		/// </summary>
		protected override bool TurnOnRule(TuningRule rule)
		{
			return !_backend.TaskExists (rule.Name, rule.Path) || _backend.EnableTask(rule.Name, rule.Path, Deserialize(rule.OnValue).Equals(true));
		}

		protected override bool TurnOffRule(TuningRule rule)
		{
			return !_backend.TaskExists (rule.Name, rule.Path) || _backend.EnableTask(rule.Name, rule.Path, Deserialize(rule.OffValue).Equals(true));
		}

		protected override bool ResetToInitialRule(TuningRule rule)
		{
			// The stored Manual value is compared as text with Enabled.
			return !_backend.TaskExists (rule.Name, rule.Path) || _backend.EnableTask(rule.Name, rule.Path, rule.ValueInLevel[Contracts.PrivacyLevel.Manual] == Serialize(true));
		}

		/// <summary>
		/// A missing task, or one whose state cannot be read, is reported as Disabled.
		/// </summary>
		public override string GetCurrentValue(TuningRule rule)
		{
		    if (!_backend.TaskExists(rule.Name, rule.Path))
		    {
                return Serialize(false);
		    }
		    bool res;
		    if (!_backend.IsTaskEnabled(rule.Name, rule.Path, out res))
			{
                return Serialize(false);
			}
			return Serialize(res);
		}

	    public override bool IsValidRule(TuningRule rule)
	    {
	        return _backend.TaskExists(rule.Name, rule.Path);
	    }

	    /// <summary>
	    /// Casts to bool, so only bool values may be passed.
	    /// </summary>
	    public override string Serialize(object val, object param = null)
		{
			return (bool)val ? "Enabled" : "Disabled";
		}

		public override object Deserialize(string val, object param = null)
		{
			return TuningDefinitionsHelper.EnabledToBool(val);
		}
	}
}
