/*
 * Response describing the active power mode with a PowerMode value, a scheme GUID held as a
 * string, and an untyped ID.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class CurrentModeResponse : DefaultResponse
    {
        #region ---Lifecycle---

        /// <summary>
        ///  To be deserialized.
        /// </summary>
        public CurrentModeResponse()
        {
            // These defaults make a default-constructed instance report the Windows mode with an
            // empty, rather than null, scheme string.
            PowerMode = PowerMode.Windows;
            SchemeGuid = "";
        }

        #endregion ---Lifecycle---

        #region ---Public---

        #region ---Attributes---

        public PowerMode PowerMode { get; set; }

        public string SchemeGuid { get; set; }

        /// <summary>
        /// Typed as Object, so readers must cast it to whatever type the sender stored.
        /// </summary>
        public Object ID { get; set; }

        #endregion ---Attributes---

        #endregion ---Public---
    }
}
