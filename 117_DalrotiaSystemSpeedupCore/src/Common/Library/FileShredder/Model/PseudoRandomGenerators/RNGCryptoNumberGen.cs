/*
 * Provides a generator that fills buffers from the platform's cryptographic random number
 * provider. Its Guid is created the first time it is read and stays the same afterwards, so the
 * key used at registration matches later lookups. Dispose releases the provider.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators
{
    public class RNGCryptoNumberGen : PseudoRNDMGen, IDisposable
    {

        private Guid rngCryptoGuid;

        public override Guid PseudoRNDMGenGuid
        {
            get
            {
                // Guid.Empty means the Guid has not been created yet.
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

        RNGCryptoServiceProvider randomProvider = new RNGCryptoServiceProvider();

        public override void NextBytes(byte[] buffer)
        {
            this.randomProvider.GetBytes(buffer);
        }

        public void Dispose()
        {
            if (randomProvider != null)
            {
                randomProvider.Dispose();
            }
        }

    }
}
