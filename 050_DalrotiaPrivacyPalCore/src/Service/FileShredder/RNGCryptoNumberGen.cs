/*
 * Generator backed by RNGCryptoServiceProvider, which fills the NextBytes buffers and is released
 * by Dispose.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;

    public class RNGCryptoNumberGen : PseudoRNDMGen, IDisposable
    {
        private Guid rngCryptoGuid;

        private RNGCryptoServiceProvider randomProvider = new RNGCryptoServiceProvider();

        public override Guid PseudoRNDMGenGuid 
        {
            get
            {
                // The Guid is created on first read and then kept, so each instance reports its
                // own fixed value.
                if (Guid.Empty == this.rngCryptoGuid)
                {
                    this.rngCryptoGuid = Guid.NewGuid();
                }

                return this.rngCryptoGuid;
            }
        }

        public override string PseudoRNDMGenName
        {
            get { return "RNGCryptoServiceProvider"; }
        }
       
        public override void NextBytes(byte[] buffer)
        {
            // Fills the whole buffer in place; a one-byte array receives one random byte.
            this.randomProvider.GetBytes(buffer);
        }
        public void Dispose()
        {
            this.randomProvider.Dispose(); 
        }
    }
}
