/*
 * Serializable enums for deletion failure reasons and for connect sections.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public enum DeletionErrors
    {
        None = 0,
        FileNotFound,
        FileFailed,
        FolderFailed,
        FileRenameFailed,
        FolderRenameFailed,
        FileNotAllowed,
        FileSystemAttribute,
        FolderNotAllowed,
        FolderSystemAttribute,
        Canceled,
        /// <summary>
        /// Implicit numbering runs from None 0 to NoSsdShred 11.
        /// </summary>
        NoSsdShred
    }

    [Serializable()]
    public enum ConnectSection
    {
        Login,
        Dashboard,
        BuyUrl,

        // Members the code uses that the enum lacked
        MyAccount,
        ValueSelection, // used by 059's ProductUrl
        /// <summary>
        /// Buy aliases BuyUrl at value 2; MyAccount is 3 and ValueSelection 4.
        /// </summary>
        Buy = BuyUrl
    }
}
