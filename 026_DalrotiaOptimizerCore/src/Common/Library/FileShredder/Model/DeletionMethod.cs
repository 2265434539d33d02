using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators;

namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model
{
    /// <summary>
    /// The definition of DeletionMethod used to wipe data 
    /// </summary>
    [Serializable()]
    public abstract class DeletionMethod
    {
        #region Public Methods
        /// <summary>
        /// Size of the buffer used for each write.
        /// </summary>
        public const int DiskOperationUnit = 6 * 1024 * 1024; // 6 MB
        public const int FreeSpaceFileUnit = 216 * 1024 * 1024; // 216 MB

        // Progress
        public delegate void ProgressEventHandler(long fileSize, int passes, long remainingData);

        public event ProgressEventHandler Progress;
        #endregion

        #region Fields

        private Guid _guid;

        /// <summary>
        /// Created lazily on first read and stable for this instance afterwards.
        /// </summary>
        public virtual Guid MethodID
        {
            get
            {
                if (Guid.Empty == _guid)
                {
                    _guid = Guid.NewGuid();
                }
                return _guid;
            }
        }

        public abstract ShredderMethods ShredderMethod { get; }
        public abstract int MethodPasses { get; }
        public abstract DeletionMethodPass[] AllPasses { get; }
        public SafetyMode Mode
        {
            get
            {
                return DeletionMethodFactory.ShredderMethodSafetyLevel(ShredderMethod);
            }
        }
        public bool IsCanceled
        {
            get;
            private set;
        }
        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Estimated bytes written: the target size times the pass count; 10 MB at 3 passes gives
        /// 30 MB.
        /// </summary>
        public long CalculateDeletionDataSize(ICollection<string> paths, long targetSize)
        {
            //approximation for the deleted freee space
            return targetSize * MethodPasses;
        }

        /// <summary>
        /// Overwrites the stream with the data of every pass of the method.
        /// </summary>
        /// <param name="stream">Stream to be overwritten.</param>
        /// <param name="deletionLength">Length of stream to be overwritten.</param>
        /// <param name="psRNMDGen">Generator used by passes without their own value.</param>
        public void OverwriteWithPasses(Stream stream, long deletionLength, PseudoRNDMGen psRNMDGen)
        {
            DeletionMethodPass[] allPasses = AllPasses;
            long oldPosition = 0;
            long deletedData = (long)Math.Min((long)stream.Length - oldPosition, deletionLength);

            CalculateDeletionDataSize(null, deletedData);

            // Buffer is at most 6 MB and never larger than the data, so small files get a small
            // buffer.
            byte[] buffer = new byte[Math.Min(6 * 1024 * 1024, deletedData)];
            for (int pass = 0; pass < this.MethodPasses; ++pass)
            {
                if (this.IsCanceled)
                {
                    break;
                }
                stream.Seek(oldPosition, SeekOrigin.Begin);
                long remainingData = deletedData;
                // Starting at the buffer's end forces a refill on the first loop, so each pass
                // creates its own pattern before writing.
                int index = buffer.Length;
                while (remainingData > 0L)
                {
                    if (this.IsCanceled)
                    {
                        break;
                    }
                    // Zero means the buffer is used up: it is refilled and writing continues from
                    // its start.
                    int data = (int)Math.Min(remainingData, (long)(buffer.Length - index));
                    if (data == 0)
                    {
                        allPasses[pass].Execute(buffer, psRNMDGen);
                        index = 0;
                    }
                    else
                    {
                        stream.Write(buffer, index, data);
                        stream.Flush();
                        remainingData -= data;
                        if (Progress != null)
                        {
                            // Pass is reported zero-based.
                            Progress(deletedData, pass, remainingData);
                        }
                    }
                }
            }
        }
        #endregion

        #region DataWriters

        /// <summary>
        /// Fills the buffer with a constant value
        /// </summary>
        /// <param name="buffer">Buffer to fill</param>
        /// <param name="value">Object containing value of byte[] type</param>
        public static void WriteConstantBuffer(byte[] buffer, object value)
        {
            // Repeats the pattern across the buffer; a 3-byte pattern fills bytes 0,1,2,0,1,2 and
            // so on.
            byte[] values = (byte[])value;
            for (int i = 0; i < buffer.Length; ++i)
            {
                buffer[i] = values[i % values.Length];
            }
        }

        /// <summary>
        /// Fills the buffer with a pseudo random number
        /// </summary>
        /// <param name="buffer">Buffer to fill</param>
        /// <param name="value">Object containing value of type PseudoRNDMGen, the generator used to create the number</param>
        public static void WriteRandom(byte[] buffer, object value)
        {
            // Makes sure some generator is registered; the bytes still come from the generator
            // passed in value.
            if (PseudoRNDMGenManager.Instance.GetSelectedRNDMGen() == null)
            {
                PseudoRNDMGen generator = new RNGCryptoNumberGen();
                PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(generator, true);
            }

            ((PseudoRNDMGen)value).NextBytes(buffer);
        }
        #endregion
                     
        /// <summary>
        /// Must be called before reusing a shared instance after a cancel, or every pass stops at
        /// once.
        /// </summary>
        public void Reset()
        {
            this.IsCanceled = false;
        }

        public void Cancel()
        {
            this.IsCanceled = true;
        }
    }
}
