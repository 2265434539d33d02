/*
 * Exception for native scanner failures that carries the native result code in ResultCode. The
 * parameterless and message-only constructors use E_FAIL. The code is written to and read from
 * serialization data under the "_resultCode" key, so it survives serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using ST.Core;

namespace ST.Engines.Interop.Patch
{
    [Serializable]
    public sealed class ScannerException : Exception
    {
        const string resultCodeName = "_resultCode";

        /// <summary>
        /// The standard COM unspecified-failure HRESULT; unchecked is needed because the hex
        /// literal exceeds int.MaxValue.
        /// </summary>
        const int E_FAIL = unchecked((int) 0x80004005);

        readonly int _resultCode;

        public ScannerException()
        {
            _resultCode = E_FAIL;
        }

        public ScannerException(string message)
            : base(message)
        {
            _resultCode = E_FAIL;
        }

        public ScannerException(string message, int code)
            : base(message)
        {
            _resultCode = code;
        }

        public ScannerException(string message, Exception inner)
            : base(message, inner)
        {
        }

        ScannerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _resultCode = info.GetInt32(resultCodeName);
        }

        public int ResultCode
        {
            get { return _resultCode; }
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            Argument.NotNull(info, "info");

            info.AddValue(resultCodeName, _resultCode);

            base.GetObjectData(info, context);
        }
    }
}
