using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Installer details with value equality; the lists are compared by their contents.
    /// </summary>
    [DataContract]
    public class InstallData
    {
        /// <summary>
        /// Path or URL for the product installation. Relative URLs are possible as well. In this case
        /// the URL of the VPM.json is used to determine the absolute URL.
        /// </summary>
        [DataMember(Name = "url")]
        public string Url { get; set; }

        /// <summary>
        /// Parameters used while process is started.
        /// </summary>
        [DataMember(Name = "parameters")]
        public string Parameters { get; set; }

        /// <summary>
        /// Public keys used to verify the digital signature of the installer file. If digital
        /// signature check is not passed, installation will fail.
        /// </summary>
        [DataMember(Name = "publicKey")]
        public List<string> PublicKeys { get; set; }

        /// <summary>
        /// If the return code of the installer process are different from 0 (success) you can
        /// add here action for given return code. For example if return code is 3010, you can add:
        ///    "returnCode" : {
        /// 	     "value" : 3010,
        /// 	     "action" : "REQUEST_REBOOT"
        ///    }
        /// </summary>
        [DataMember(Name = "returnCodes")]
        public List<ReturnCodeAction> ReturnCodeActions { get; set; }

        protected bool Equals(InstallData other)
        {
            // The lists use ExtendedEqualityComparer so that equal keys and return codes in the
            // same order match, whatever the list instance.
            return string.Equals(Url, other.Url)
                    && string.Equals(Parameters, other.Parameters)
                    && ExtendedEqualityComparer<List<string>>.Default.Equals(PublicKeys, other.PublicKeys)
                    && ExtendedEqualityComparer<List<ReturnCodeAction>>.Default.Equals(ReturnCodeActions, other.ReturnCodeActions);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((InstallData)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Url != null ? Url.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Parameters != null ? Parameters.GetHashCode() : 0);
                // Hashes list sizes, which agree whenever Equals finds the contents equal.
                hashCode = (hashCode * 397) ^ (PublicKeys != null ? PublicKeys.Count : 0);
                hashCode = (hashCode * 397) ^ (ReturnCodeActions != null ? ReturnCodeActions.Count : 0);
                return hashCode;
            }
        }
    }
}
