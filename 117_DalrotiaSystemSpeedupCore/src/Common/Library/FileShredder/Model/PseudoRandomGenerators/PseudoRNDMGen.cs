using System;
using System.Linq;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators
{
    /// <summary>
    /// Pseudo RNDM Generator abstract class
    /// </summary>
    public abstract class PseudoRNDMGen
    {
        /// <summary>
        /// Name of the pseudo RNDM generator
        /// </summary>
        public abstract String PseudoRNDMGenName
        {
            get;
        }

        /// <summary>
        /// Guid of the pseudo RNDM generator
        /// </summary>
        public abstract Guid PseudoRNDMGenGuid
        {
            get;
        }

        /// <summary>
        /// Random bytes must be implemented by the inheriting class
        /// </summary>
        /// <param name="buffer">Empty buffer to be filled with RNDM values</param>
        public abstract void NextBytes(byte[] buffer);

        /// <summary>
        /// Default formula to obtain the next random value for this pseudo rng
        /// </summary>
        /// <returns>Random byte value drawn from the selected generator</returns>
        public int Next()
        {
            int number = 0;
            byte[] buf = new byte[1];
            // Bytes come from the manager's selected generator, not from this instance.
            PseudoRNDMGen prndmgen = PseudoRNDMGenManager.Instance.GetSelectedRNDMGen();

            prndmgen.NextBytes(buf);

            byte[] bufferForPrimeNumber = new byte[1];
            bool isPNumber = false;
            // Repeats until the drawn byte is prime; 54 of the 256 byte values qualify, from 2 up
            // to 251.
            do
            {
                prndmgen.NextBytes(bufferForPrimeNumber);
                isPNumber = IsPrime(bufferForPrimeNumber[0]);
            } while (!isPNumber);

            try
            {
                int buffIntVal = buf[0];
                Console.WriteLine(buffIntVal);

                if (buffIntVal < int.MaxValue && buffIntVal > int.MinValue)
                {
                    // A byte is 0 to 255, so the result always stays in that range.
                    number = Math.Abs((short)buf[0]);
                }
                else
                {
                    number = 0;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + number);
            }
            return number;
        }

        /// <summary>
        /// Returns a random number between a min and max.
        /// </summary>
        /// <param name="minValue">Minimum value for the range</param>
        /// <param name="maxValue">Maximum value for the range</param>
        /// <returns>A random number in the given range</returns>
        public int Next(int minValue, int maxValue)
        {
            byte[] buf = new byte[1];
            byte[] bufferForPrimeNumber = new byte[1];
            PseudoRNDMGen prndmgen = PseudoRNDMGenManager.Instance.GetSelectedRNDMGen();
            prndmgen.NextBytes(buf);

            bool isPNumber = false;
            do
            {
                prndmgen.NextBytes(bufferForPrimeNumber);
                isPNumber = IsPrime(bufferForPrimeNumber[0]);
            } while (!isPNumber);

            double value = Convert.ToDouble(buf[0]);
            int lenghtValue = maxValue - minValue;
            double valueNorm = Convert.ToDouble(bufferForPrimeNumber[0] / 255d) * lenghtValue;

            // Parsed as (x % valueNorm) * length, then floored. Example: min 0, max 10, byte 128,
            // prime 51: valueNorm is 2, 0.502 % 2 is 0.502, times 10 floors to 5, so 5 is
            // returned.
            double numbercalculated = lenghtValue == 0 ? 0d : Math.Floor((Math.Max((0d), (value / 255d))) % valueNorm * lenghtValue);
            return (int)(minValue + numbercalculated);
        }

        /// <summary>
        /// Trial division by odd numbers up to the square root. For byte inputs, 0, 1 and even
        /// numbers other than 2 are not prime.
        /// </summary>
        public bool IsPrime(int pNumber)
        {
            if ((pNumber & 1) == 0)
            {
                if (pNumber == 2)
                    return true;
                else
                    return false;
            }

            for (int i = 3; (i * i) <= pNumber; i += 2)
            {
                if ((pNumber % i) == 0)
                    return false;
            }

            return pNumber != 1;
        }

    }
}
