/*
 * Serializable argument messages, each deriving from Message, carry request parameters for license
 * activation, notifications, product update install, boot optimization and scanner queries.
 * Callers fill public properties or fields, and the classes hold no logic beyond the
 * ActivateLicenseArgs constructors. NotificationNewMessageArgs and NotificationGetMessagesArgs are
 * the argument types taken by the INotificationService methods. StartupKeys holds one key name
 * string.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class ActivateLicenseArgs : Message
    {
        /// <summary>
        /// Leaves Email and Code null until they are assigned.
        /// </summary>
        public ActivateLicenseArgs()
        {

        }

        /// <summary>
        /// Stores both values as given, with no check for null or empty strings.
        /// </summary>
        public ActivateLicenseArgs(string email, string code)
        {
            Email = email;
            Code = code;

        }
        public String Email { get; set; }

        public String Code { get; set; }

    }

    //notifications
    [Serializable]
    public class NotificationNewMessageArgs : Message
    {
        public int SessionId { get; set; }
        public NotificationMessageId MessageId { get; set; }
        public List<string> MessageParams { get; set; }
    }

    [Serializable]
    public class NotificationGetMessagesArgs : Message
    {
        public int SessionId { get; set; }
    }

    [Serializable]
    public class ProductUpdateInstallArgs : Message
    {
        public bool RunFromService { get; set; }

        public bool VerySilent { get; set; }
    }

    [Serializable]
    public class BootOptimizeItemsArgs : Message
    {
        /// <summary>
        /// ItemId is a list despite its singular name, so one message carries several item ids
        /// alongside a single NewState.
        /// </summary>
        public List<int> ItemId { get; set; }
        public int NewState { get; set; }
    }

    [Serializable]
    public class BootOptimizerGetHisotryArgs : Message
    {
        public int NumOfLastItems { get; set; }
    }

    [Serializable]
    public class ScannerQuerySubcategoryItemsArgs : Message
    {
        /// <summary>
        /// The scanner argument types use public fields rather than properties.
        /// </summary>
        public String Category;
        public String Subcategory;
    }

    [Serializable]
    public class ScannerQuerySetValuesArgs : Message
    {
        public bool Value;
    }

    [Serializable]
    public class ScannerQuerySetSubcategoryValueArgs : Message
    {
        public String Category;
        public String Subcategory;
        public bool Value;
    }

    [Serializable]
    public class ScannerQuerySetValueArgs : Message
    {
        public Int64 Id;
        public bool Value;
    }

    [Serializable]
    public class ScannerDeleteSubcategoryItemsArgs : Message
    {
        public String Category;
        public String Subcategory;
        /// <summary>
        /// Ids is paired with the Category and Subcategory names in the same message.
        /// </summary>
        public List<Int64> Ids;

    }

    /// <summary>
    /// HideMicrosoftApps is a static field holding a key name string.
    /// </summary>
    public static class StartupKeys
    {
        public static String HideMicrosoftApps = "HideMicrosoft";
    }
}
