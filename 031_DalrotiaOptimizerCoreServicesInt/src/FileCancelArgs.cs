/*
 * Says whether a canceled file should be deleted, using a nullable flag.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class FileCancelArgs : DefaultArgs
    {
        public bool? DeleteCanceledFile { get; set; }

        public FileCancelArgs(bool? deleteCanceledFile)
        {
            DeleteCanceledFile = deleteCanceledFile;
        }

        /// <summary>
        /// The parameterless constructor sets false rather than null. Only the other constructor
        /// can leave the flag null.
        /// </summary>
        public FileCancelArgs()
        {
            DeleteCanceledFile = false;
        }
    }
}
