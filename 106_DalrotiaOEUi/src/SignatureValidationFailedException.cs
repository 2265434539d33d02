// The exception the UI signature validator throws and the web UI host catches (first commit lacks it).
using System;

namespace Dalrotia.OE.Ui
{
    public class SignatureValidationFailedException : Exception
    {
        public SignatureValidationFailedException(string fileName, string message)
            : base(message)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
