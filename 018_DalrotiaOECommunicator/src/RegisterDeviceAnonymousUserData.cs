/*
 * Carries an anonymous registration token, serialized under the member name "token".
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.Communicator {
  [DataContract]
  public class RegisterDeviceAnonymousUserData {
    public RegisterDeviceAnonymousUserData(string token) {
      Token = token;
    }

    [DataMember(Name = "token")]
    public string Token { get; set; }
  }
}
