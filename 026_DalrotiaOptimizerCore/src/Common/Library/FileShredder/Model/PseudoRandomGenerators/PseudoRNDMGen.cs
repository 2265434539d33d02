/*
 * Base class for the random sources used by the overwrite passes. Subclasses supply only a name,
 * an identifier and NextBytes. Next and Next(min, max) are built on top of whichever generator the
 * singleton manager has selected, not on the instance they are called on, so a generator must be
 * selected before either is called.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators
{
    using System;

    public abstract class PseudoRNDMGen
    {
        public abstract String PseudoRNDMGenName{ get; }
        public abstract Guid PseudoRNDMGenGuid { get; }
        public abstract void NextBytes(byte[] buffer);

        public Int32 Next()
        {
            // The result comes from the first random byte. Next therefore returns a value in
            // 0..255, which is why callers can mask it with 0xff without losing anything.
            var randomNumber = 0x00;
            var tryNumberGen = new byte[1];
            var pseudoRndmGenInstance = PseudoRNDMGenManager.Instance.GetSelectedRNDMGen();
            
            pseudoRndmGenInstance.NextBytes(tryNumberGen);
            var bNumber = new byte[1];
            bool isPrime;

            do
            {
                pseudoRndmGenInstance.NextBytes(bNumber);
                isPrime = IsPrime(bNumber[0]);

            } while (!isPrime);

            try
            {
                int tmp = tryNumberGen[0];
                Console.WriteLine(tmp);

                if (tmp < Int32.MaxValue && tmp > Int32.MinValue)
                {
                    randomNumber = (Math.Abs((Int16)tryNumberGen[0]));
                }
                else 
                {
                    randomNumber = 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + randomNumber);
            }

            return randomNumber;
        }

        /// <summary>
        /// Two bytes are used: minMaxNr sets the position within the range, and randomNr, which is
        /// redrawn until it is prime, sets the modulus. Only 54 of the 256 byte values are prime,
        /// so this takes about 4.7 draws on average.
        /// </summary>
        public Int32 Next(Int32 minValue, Int32 maxValue)
        {

            var minMaxNr = new byte[1];
            var randomNr = new byte[1];
            var pseudoRndmGen = PseudoRNDMGenManager.Instance.GetSelectedRNDMGen();
            
            pseudoRndmGen.NextBytes(minMaxNr);
            bool isPrime;

            do
            {
                pseudoRndmGen.NextBytes(randomNr);
                isPrime = IsPrime(randomNr[0]);

            } while (!isPrime);

            double values = Convert.ToDouble(minMaxNr[0]);
            int newMax = (maxValue - minValue);
            // Worked example with min 0, max 10, minMaxNr 128 and randomNr 127: dNewMax = 127/255
            // × 10 ≈ 4.98, normalizedValue = 0.502 % 4.98 = 0.502, and the result is floor(5.02) =
            // 5. With min equal to max, the modulus is 0 and the ternary below returns minValue.
            double dNewMax = (Convert.ToDouble(randomNr[0]) / 255f) * newMax;
            double normalizedValue =  Math.Max(0, values / 255f) % dNewMax;
            // For a positive span, the result can reach maxValue only when minMaxNr is 255 and
            // dNewMax exceeds 1, because 1.0 × newMax floors to newMax.
            double scaleddValue = newMax == 0 ? 0 : Math.Floor(normalizedValue * newMax);
            
            return (Int32)(minValue + scaleddValue);
        }

        /// <summary>
        /// The check is trial division. Even inputs are prime only when they equal 2, odd inputs
        /// are divided by the odd numbers 3, 5, 7 and so on while i × i ≤ n, and 1 is rejected at
        /// the end. For example, 9 fails at i = 3, and 0 is even and not 2, so it is not prime.
        /// </summary>
        public bool IsPrime(Int32 pNumber)
        {
            /* special cases */
            if ((pNumber & 1) == 0)
            {
                if (pNumber == 2)
                    return true;
                else
                    return false;
            }

            for (Int32 i = 3; (i * i) <= pNumber; i += 2)
            {
                if ((pNumber % i) == 0)
                    return false;
            }
            return pNumber != 1;
        }
    }
}
