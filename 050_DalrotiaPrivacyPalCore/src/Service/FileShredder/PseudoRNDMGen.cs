/*
 * Abstract random source whose subclasses supply raw bytes through NextBytes, along with an
 * identifying name and Guid. Both Next overloads draw their bytes from the manager's currently
 * selected generator, not from the instance they are called on, and derive an int from single
 * bytes.
 */
namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using System;

    public abstract class PseudoRNDMGen
    {
        public abstract string PseudoRNDMGenName { get; }

        public abstract Guid PseudoRNDMGenGuid { get; }

        /// <summary>
        /// Returns one random byte from the selected generator as an int in the range 0 to 255.
        /// </summary>
        public int Next()
        {
            int retVal = 0;
            PseudoRNDMGen RNDMG = null;
            byte[] generatedNumber = new byte[1];
            RNDMG = PseudoRNDMGenManager.Instance.GetSelectedRNDMGen();
            RNDMG.NextBytes(generatedNumber);

            byte[] generatedPrime = new byte[1];

            bool tmpIsPrime = false;
            do
            {
                RNDMG.NextBytes(generatedPrime);
                tmpIsPrime = this.IsPrime(generatedPrime[0]);
            }
            while (tmpIsPrime != true);

            try
            {
                int myInt = (int)generatedNumber[0];
                Console.WriteLine(myInt);

                if (myInt < int.MaxValue && myInt > int.MinValue)
                {
                    // A byte fits in a short without a sign change, so Math.Abs leaves it as is:
                    // byte 200 returns 200.
                    retVal = Math.Abs((short)generatedNumber[0]);
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + retVal);
            }

            return retVal;
        }

        public int Next(int minValue, int maxValue)
        {
            byte[] rndNumberArray1 = new byte[1];
            byte[] rndNumberArray2 = new byte[1];
            PseudoRNDMGen RNDMG = null;

            RNDMG = PseudoRNDMGenManager.Instance.GetSelectedRNDMGen();
            RNDMG.NextBytes(rndNumberArray1);

            bool tmpIsPrime = false;
            do
            {
                RNDMG.NextBytes(rndNumberArray2);
                tmpIsPrime = this.IsPrime(rndNumberArray2[0]);
            }
            while (tmpIsPrime != true);

            double sRand = Convert.ToDouble(rndNumberArray1[0]);
            int stepWidth = maxValue - minValue;
            double count = Convert.ToDouble(rndNumberArray2[0]) / 255 * stepWidth;
            // Modulo and multiply bind left to right, so this is floor(((byte1/255) % count) *
            // stepWidth). Example with minValue 0, maxValue 10, byte1 51 and byte2 127: count =
            // 127/255*10 ≈ 4.98, 51/255 = 0.2, 0.2 % 4.98 = 0.2, times 10 gives 2, so the method
            // returns 2.
            double tmpRand = Math.Floor(Math.Max(0.0, (sRand/255.0)) % count*stepWidth);

            // When minValue equals maxValue, the result is minValue.
            double value = stepWidth == 0 ? 0.0 : tmpRand;

            return (int)(minValue + value);
        }

        /// <summary>
        /// Uses trial division: an even number is prime only if it is 2, and an odd number is
        /// tested against odd divisors up to its square root, with 1 excluded. For 9, divisor 3
        /// gives false; for 7, 3*3 exceeds 7 and the result is true.
        /// </summary>
        public bool IsPrime(int pNumber)
        {
            // 2 is a Prime
            if ((pNumber & 1) == 0)
            {
                if (pNumber == 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // if not 2 but an even number, it can't be a prime

            /* Any non-prime number number can be divided evenly into a number
               less than or equal to the square root of itself
               to check primeness, we only gotta check numbers up to the square's root! */
            for (int i = 3; (i * i) <= pNumber; i += 2)
            {
                if ((pNumber % i) == 0)
                {
                    return false;
                }
            }

            return pNumber != 1;
        }

        public abstract void NextBytes(byte[] buffer);
    }
}
