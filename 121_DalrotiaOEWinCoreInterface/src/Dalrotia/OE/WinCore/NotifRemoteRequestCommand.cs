/*
 * A serializable notification command that pairs an HTML message with a string-keyed parameter
 * dictionary.
 */
using System.Runtime.Serialization;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
  [DataContract]
  public class NotifRemoteRequestCommand : NotifCommandBase
  {
    /// <summary>
    /// The base always gets 0 and "overwrite"; the dictionary is stored as passed, null included.
    /// </summary>
    public NotifRemoteRequestCommand(string htmlMessage, System.Collections.Generic.Dictionary<string, string> parameters) : base(htmlMessage, 0, "overwrite") { Parameters = parameters; }

    /// <summary>
    /// Serialized under the short key "p".
    /// </summary>
    [DataMember(Name = "p")]
    public System.Collections.Generic.Dictionary<string, string> Parameters
    {
      get;
      set;
    }

  }
}
