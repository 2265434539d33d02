/*
 * Registers resource provider substitutes with the ACP message broker for objects exported under
 * the "SubstituteRepository" contract. A repository without a registration condition gets a
 * provider at once. Conditional repositories are kept as SubstituteRegistrationData entries and
 * are registered or unregistered as the evaluators' verdicts change.
 * SubstituteResourceProviderFactory builds every provider, and each evaluator's ConditionChanged
 * event re-checks all stored entries.
 */
using Dalrotia.OE.WinCore.AcpSubstitute;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Extensions;

namespace Dalrotia.OE.ServiceHost.AcpSubstitute
{
  [Export(typeof(ISubstituteRegistrator))]
  public class SubstituteRegistrator : ISubstituteRegistrator
  {
    private readonly IAcpMessageBroker acpMessageBroker;
    private readonly List<IConditionEvaluator> evaluators;
    private readonly SubstituteResourceProviderFactory substituteResourceProviderFactory;
    private readonly WinCore.Lazy<WinCore.Interface.ILogger> logger = new WinCore.Lazy<WinCore.Interface.ILogger>(WinCore.LoggerFacade.GetCurrentClassLogger);

    /// <summary>
    /// Entries stay here for the registrator's lifetime, whether registered or not, so later
    /// condition changes can switch them on and off.
    /// </summary>
    private readonly List<SubstituteRegistrationData> conditionalSubstituteRegistrationDatas = new List<SubstituteRegistrationData>();

    [ImportingConstructor]
    public SubstituteRegistrator(IAcpMessageBroker acpMessageBroker, 
      [ImportMany] IEnumerable<IConditionEvaluator> evaluators)
    {
      this.acpMessageBroker = acpMessageBroker;
      this.evaluators = evaluators.ToList();
      // Because this subscription happens in the constructor, a condition change can arrive before
      // RegisterSubstitutes runs; it then re-checks an empty list.
      this.evaluators.ForEach(e => e.ConditionChanged += OnConditionChanged);
      substituteResourceProviderFactory = new SubstituteResourceProviderFactory(this.acpMessageBroker);
    }

    public void RegisterSubstitutes()
    {
      foreach (var repository in FindExportedSubstituteRepositories())
      {
        try
        {
          var substituteRepositoryAttribute = GetSubstituteRepositoryAttribute(repository);
          var condition = GetRegistrationConditionAttribute(repository);
          
          if (condition == null)
          {
            RegisterSubstituteRepository(repository, substituteRepositoryAttribute);
          }
          else
          {
            AddConditionalSubstituteRepository(repository, substituteRepositoryAttribute, condition);
          }
        }
        catch (Exception e)
        {
          logger.Value.Error("Failed to create substitute provider. " + e.Message);
        }
      }
    }

    private void AddConditionalSubstituteRepository(object repository,
      SubstituteRepositoryAttribute substituteRepositoryAttribute, IRegistrationCondition condition)
    {
      var substituteRegistrationData = new SubstituteRegistrationData
      {
        ResourceRepository = repository,
        SubstituteRepositoryAttribute = substituteRepositoryAttribute,
        Condition = condition
      };

      // The entry is stored before its first evaluation. If that evaluation throws, the exception
      // reaches the catch in RegisterSubstitutes, but the entry stays in the list and is retried
      // on the next condition change.
      conditionalSubstituteRegistrationDatas.Add(substituteRegistrationData);
      ReEvaluateConditionalSubstitute(substituteRegistrationData);
    }

    private void RegisterSubstituteRepository(object repository, SubstituteRepositoryAttribute attribute)
    {
      var substituteProvider = substituteResourceProviderFactory.CreateSubstituteProviderFromRepository(repository, attribute);
      acpMessageBroker.RegisterResourceProviderSubstitute(substituteProvider.ResourceLocation, substituteProvider);
    }

    private void OnConditionChanged(object sender, EventArgs eventArgs)
    {
      ReEvaluateConditionalSubstitutes();
    }

    private void ReEvaluateConditionalSubstitutes()
    {
      foreach (var substituteRegistrationData in conditionalSubstituteRegistrationDatas)
      {
        try
        {
          ReEvaluateConditionalSubstitute(substituteRegistrationData);
        }
        catch (Exception e)
        {
          logger.Value.Error("Failed to create substitute provider. " + e.Message);
        }
      }
    }

    private void ReEvaluateConditionalSubstitute(SubstituteRegistrationData substituteRegistrationData)
    {
      // Evaluators are asked in list order and the first non-null answer wins. If every evaluator
      // returns null, the result is null, neither branch below runs, and the registration stays as
      // it is.
      var conditionIsEvaluated = evaluators
        .Select(e => e.Evaluate(substituteRegistrationData.Condition))
        .FirstOrDefault(r => r != null);

      // Only transitions act: a registered entry judged false is unregistered, and an unregistered
      // entry judged true is registered, while a repeated verdict changes nothing.
      if (substituteRegistrationData.IsRegistered 
        && conditionIsEvaluated == false)
      {
        acpMessageBroker.UnregisterResourceProviderSubstitute(substituteRegistrationData.SubstituteRepositoryAttribute.GetResourceLocation());
        substituteRegistrationData.IsRegistered = false;
      }

      if (!substituteRegistrationData.IsRegistered 
        && conditionIsEvaluated == true)
      {
        RegisterSubstituteRepository(substituteRegistrationData.ResourceRepository,
          substituteRegistrationData.SubstituteRepositoryAttribute);
        // The flag is set only after registration succeeds, so a registration that throws leaves
        // it false and is attempted again on the next re-check.
        substituteRegistrationData.IsRegistered = true;
      }
    }

    private SubstituteRepositoryAttribute GetSubstituteRepositoryAttribute(object obj)
    {
      var substituteRepositoryAttribute = obj.GetType().GetCustomAttribute<SubstituteRepositoryAttribute>(false);
      if (substituteRepositoryAttribute == null)
      {
        throw new Exception(
          $"Failed to create substitute provider for {obj.GetType()}. No SubstituteRepository attribute defined.");
      }
      return substituteRepositoryAttribute;
    }

    private IEnumerable<object> FindExportedSubstituteRepositories()
    {
      // Reads every export under the string contract "SubstituteRepository" from the shared
      // composition container, whatever its type.
      return DiContainer.CompositionContainer.GetExportedValues<object>("SubstituteRepository");
    }

    private IRegistrationCondition GetRegistrationConditionAttribute(object obj)
    {
      // A null result, meaning no condition attribute, makes RegisterSubstitutes treat the
      // repository as unconditional.
      return obj.GetType().GetCustomAttribute<IRegistrationCondition>(true);
    }
  }
}
