/*
 * Declares a source that yields privacy profile rules as a list of strings.
 */
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    public interface IPrivacyProfileBackend
    {
        List<string> LoadRules();
    }
}
