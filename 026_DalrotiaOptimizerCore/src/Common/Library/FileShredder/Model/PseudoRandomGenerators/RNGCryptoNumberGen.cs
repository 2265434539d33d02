/*
 * Random source backed by the cryptographic RNGCryptoServiceProvider. Each instance has its own
 * identifier and provider, and Dispose releases the provider.
 */
using System;
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators
{
    using System.Security.Cryptography;

    public class RNGCryptoNumberGen : PseudoRNDMGen, IDisposable
    {
        private Guid rngCryptoGuid = new Guid();
        private RNGCryptoServiceProvider randomProvider = new RNGCryptoServiceProvider();

        #region Overrides

        public override Guid PseudoRNDMGenGuid
        {
            get
            {
                // The identifier is generated on first read and then cached, so every later read
                // on the same instance returns the same Guid.
                if (Guid.Empty == rngCryptoGuid)
                {
                    rngCryptoGuid = Guid.NewGuid();
                }

                return rngCryptoGuid;
            }
        }

        public override string PseudoRNDMGenName
        {
            get { return "RNGCryptoServiceProvider"; }
        }

        #endregion

        /// <summary>
        /// The whole buffer is filled with cryptographically strong random bytes. Next and
        /// Next(min, max) in the base class request one byte at a time.
        /// </summary>
        public override void NextBytes(byte[] buffer)
        {
            randomProvider.GetBytes(buffer);
        }

        /// <summary>
        /// After Dispose, the provider is released, so NextBytes should no longer be called on this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            randomProvider.Dispose();
        }

    }
}
