/*
 * Data contract for the success reply to AUTH.LOGIN.GENERATE_ADLU, as registered in
 * AnonymousDashboardLoginUrlMessages; each property maps to the JSON key named in its DataMember
 * attribute.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    using System.Runtime.Serialization;

    [DataContract]
    public class AnonymousDashboardLoginResponse
    {
        [DataMember(Name = "adlu")]
        public string ADLU { get; set; }

        [DataMember(Name = "token")]
        public string Token { get; set; }

        /// <summary>
        /// Plain int values read from pollInterval and pollTimeOut.
        /// </summary>
        [DataMember(Name = "pollInterval")]
        public int PollIntervalInSeconds { get; set; }

        [DataMember(Name = "pollTimeOut")]
        public int PollTimeOutInSeconds { get; set; }

        [DataMember(Name = "target")]
        public string Target { get; set; }

        [DataMember(Name = "windowid")]
        public string WindowId { get; set; }
    }
}
