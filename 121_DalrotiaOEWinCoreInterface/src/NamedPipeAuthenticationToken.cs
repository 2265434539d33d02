namespace Dalrotia.OE.WinCore.Interface
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Only ProcessId and Handle are data members, so IsProcessAuthenticated is not serialized and
    /// arrives false on the receiving side.
    /// </summary>
    [DataContract]
    public class NamedPipeAuthenticationToken
    {
        /// <summary>
        ///     a reference for the client process id
        /// </summary>
        [DataMember]
        public int ProcessId { get; set; }

        /// <summary>
        ///     temporary Handle to the client process
        /// </summary>
        [DataMember]
        public int Handle { get; set; }

        /// <summary>
        ///     Flag whether the client process could be authenticated
        /// </summary>
        public bool IsProcessAuthenticated { get; protected set; }

        public IntPtr HandlePtr
        {
            // The handle travels as a 32-bit int, so the pointer is rebuilt from those bits only.
            get { return new IntPtr(Handle); }
            // ToInt32 throws OverflowException on a 64-bit process when the pointer value exceeds
            // the int range.
            set { Handle = value.ToInt32(); }
        }

        /// <summary>
        ///     Get a standard token for a process with no authentification support
        /// </summary>
        public static NamedPipeAuthenticationToken GetToken(int processId)
        {
            // The token carries a zero handle yet is marked authenticated, so callers must not
            // treat IsProcessAuthenticated as proof of a checked handle.
            return new NamedPipeAuthenticationToken
            {
                ProcessId = processId,
                HandlePtr = IntPtr.Zero,
                IsProcessAuthenticated = true
            };
        }
    }
}
