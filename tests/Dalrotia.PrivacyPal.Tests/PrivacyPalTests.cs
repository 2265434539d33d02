using System;
using System.IO;
using System.Linq;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Service.FileShredder;
using Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes;
using Xunit;

namespace Dalrotia.PrivacyPal.Tests
{
    public class PrivacyPalTests
    {
        // Pipe messages travel as "Type:json"; the receiver finds the type among the registered contracts.
        [Fact]
        public void MessageEnvelopeRoundTripsARequest()
        {
            typeof(DefaultResponse).Assembly.RegisterAdditionalTypes();
            var args = new FileShredderArgs { Method = "Shred", Interface = "IFileShredderServiceHost", Token = "t" };

            var text = args.CreateXml();
            var back = MessageEnvelope.Deserialize(text).Message;

            Assert.StartsWith("FileShredderArgs:", text);
            Assert.IsType<FileShredderArgs>(back);
            Assert.Equal("Shred", back.Method);
            Assert.Equal("IFileShredderServiceHost", back.Interface);
        }

        [Fact]
        public void UnknownTypeInEnvelopeGivesNoMessage()
        {
            typeof(DefaultResponse).Assembly.RegisterAdditionalTypes();
            Assert.Null(MessageEnvelope.Deserialize("NoSuchType:{}").Message);
        }

        // Shredding: every pass of the method overwrites the file's bytes, then the file is removed.
        [Theory]
        [InlineData(typeof(DoDMethod3P))]
        [InlineData(typeof(Gutmann))]
        public void ShredderOverwritesAndDeletesATempFile(Type methodType)
        {
            var file = Path.Combine(Path.GetTempPath(), "pp-shred-" + Guid.NewGuid() + ".txt");
            var original = Enumerable.Repeat((byte)'A', 10000).ToArray();
            File.WriteAllBytes(file, original);
            var method = (DeletionMethod)Activator.CreateInstance(methodType);
            var passes = 0;
            method.Progress += (size, pass, remaining) => { if (remaining == 0) passes++; };

            PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new RNGCryptoNumberGen(), true);
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite))
                method.OverwriteWithPasses(stream, stream.Length, PseudoRNDMGenManager.Instance.GetSelectedRNDMGen());
            var after = File.ReadAllBytes(file);
            OwnFileSystem.DeleteFile(new FileInfo(file));

            Assert.Equal(method.MethodPasses, passes);
            Assert.Equal(original.Length, after.Length);
            Assert.NotEqual(original, after);
            Assert.False(File.Exists(file));
        }
    }
}
