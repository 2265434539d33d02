// The shredder method base and its pass (missing here; written after the Optimizer's DeletionMethod and
// DeletionMethodPass in 026, for this part's ShredderMethods, SafetyMode and random generators).
using System;
using System.IO;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    public class DeletionMethodPass
    {
        public DeletionMethodPass(DeletionMethodPassFunc func, object passValue = null)
        {
            Function = func;
            PassValue = passValue;
        }

        public DeletionMethodPassFunc Function { get; set; }
        public object PassValue { get; set; }

        /// <summary>A pass without a value of its own gets the generator.</summary>
        public void Execute(byte[] buffer, PseudoRNDMGen generator)
        {
            Function(buffer, PassValue ?? generator);
        }
    }

    public abstract class DeletionMethod
    {
        public abstract ShredderMethods ShredderMethod { get; }
        public abstract int MethodPasses { get; }
        public abstract DeletionMethodPass[] AllPasses { get; }

        /// <summary>One random pass is Basic; every other method is Military.</summary>
        public SafetyMode Mode => ShredderMethod == ShredderMethods.Basic_Random_1_Pass ? SafetyMode.Basic : SafetyMode.Military;

        public bool IsCanceled { get; private set; }

        public event Action<long, int, long> Progress;

        /// <summary>Overwrites the first deletionLength bytes of the stream once per pass, each pass from the start.</summary>
        public void OverwriteWithPasses(Stream stream, long deletionLength, PseudoRNDMGen generator)
        {
            var passes = AllPasses;
            var length = Math.Min(stream.Length, deletionLength);
            var buffer = new byte[Math.Max(1, Math.Min(6 * 1024 * 1024, length))];
            for (var pass = 0; pass < passes.Length && !IsCanceled; pass++)
            {
                stream.Seek(0, SeekOrigin.Begin);
                passes[pass].Execute(buffer, generator);
                for (var remaining = length; remaining > 0 && !IsCanceled;)
                {
                    var count = (int)Math.Min(remaining, buffer.Length);
                    stream.Write(buffer, 0, count);
                    remaining -= count;
                    Progress?.Invoke(length, pass, remaining);
                }
                stream.Flush();
            }
        }

        public static void WriteConstantBuffer(byte[] buffer, object value)
        {
            var values = (byte[])value;
            for (var i = 0; i < buffer.Length; ++i)
                buffer[i] = values[i % values.Length];
        }

        public static void WriteRandom(byte[] buffer, object value)
        {
            if (PseudoRNDMGenManager.Instance.GetSelectedRNDMGen() == null)
                PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new RNGCryptoNumberGen(), true);
            ((PseudoRNDMGen)(value as PseudoRNDMGen ?? PseudoRNDMGenManager.Instance.GetSelectedRNDMGen())).NextBytes(buffer);
        }

        public void Reset() => IsCanceled = false;

        public void Cancel() => IsCanceled = true;
    }
}
