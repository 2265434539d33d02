/*
 * Carries out an open action, given public keys and a service identifier.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.MiniGui
{
    public interface IOpenActionExecutor
    {
        void Execute(OpenActionData openActionData, IEnumerable<string> publicKeys, string serviceIdentifier);
    }
}
