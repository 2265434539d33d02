 /*
  * Cancel arguments with a nullable delete-canceled-file flag.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class FileCancelArgs : DefaultArgs
    {
        public bool? DeleteCanceledFile { get; set; }
        /// <summary>
        /// Null is kept as given, a third state beside true and false.
        /// </summary>
        public FileCancelArgs(bool? deleteCanceledFile)
        {
            this.DeleteCanceledFile = deleteCanceledFile;
        }

        /// <summary>
        /// Defaults to false, not null.
        /// </summary>
        public FileCancelArgs()
        {
            this.DeleteCanceledFile = false;
        }
    }
}
