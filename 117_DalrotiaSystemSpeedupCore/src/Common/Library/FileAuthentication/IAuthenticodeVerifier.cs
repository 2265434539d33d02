/*
 * Declares internal Authenticode checks on a file path: one built-in check, one against given
 * public keys, and a key list.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication
{
    internal interface IAuthenticodeVerifier
    {
        bool VerifyDalrotiaSignature(string file);
        bool VerifySignature(string file, IEnumerable<string> validPublicKeys);
        IEnumerable<string> GetValidPublicKeys();
    }
}
