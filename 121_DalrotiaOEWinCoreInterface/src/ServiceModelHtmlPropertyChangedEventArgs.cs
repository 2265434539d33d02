/*
 * Event arguments naming a ServiceModel, one property name and a user SID; the model and SID are
 * fixed, while PropertyName keeps a public setter.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public class ServiceModelHtmlPropertyChangedEventArgs : EventArgs
    {
        public ServiceModelHtmlPropertyChangedEventArgs(ServiceModel serviceModel, string propertyName, string userSid)
        {
            ServiceModel = serviceModel;
            PropertyName = propertyName;
            UserSid = userSid;
        }

        public ServiceModel ServiceModel { get; private set; }

        public string PropertyName { get; set; }

        public string UserSid { get; private set; }
    }
}
