/*
 * Holds one conditional substitute repository with its attribute and condition, plus whether its
 * provider is currently registered with the broker.
 */
using Dalrotia.OE.WinCore.AcpSubstitute;
using Dalrotia.OE.WinCore.AcpMessageProvider;

namespace Dalrotia.OE.ServiceHost.AcpSubstitute
{
  public class SubstituteRegistrationData
  {
    public SubstituteRepositoryAttribute SubstituteRepositoryAttribute { get; set; }
    public IRegistrationCondition Condition { get; set; }
    public object ResourceRepository { get; set; }
    public bool IsRegistered { get; set; }
  }
}
