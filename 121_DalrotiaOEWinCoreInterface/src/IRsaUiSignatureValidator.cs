/*
 * Contract with no return value for validating one named file or a list of files.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IRsaUiSignatureValidator
    {
        void Validate(string fileName);
        void Validate(List<string> files);
    }
}
