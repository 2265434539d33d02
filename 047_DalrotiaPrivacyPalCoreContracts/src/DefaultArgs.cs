/*
 * Common serializable base for request arguments; adds nothing to Message.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable]
    public class DefaultArgs : Message { }
}
