 /*
  * Arguments for IHostCommunicationService.Start: a pipe name, a parent Type and a parent object.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class CommunicationStartArgs : DefaultArgs
    {
        public string PipeName { get; set; }
        public Type ParentType { get; set; }
        public object ParentObject { get; set; }
    }
}
