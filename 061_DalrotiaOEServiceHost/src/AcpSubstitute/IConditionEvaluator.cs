/*
 * Evaluates a registration condition to a nullable bool and raises ConditionChanged.
 */
using Dalrotia.OE.WinCore.AcpSubstitute;
using System;

namespace Dalrotia.OE.ServiceHost.AcpSubstitute
{
    public interface IConditionEvaluator
    {
        event EventHandler ConditionChanged;

        bool? Evaluate(IRegistrationCondition condition);
    }
}
