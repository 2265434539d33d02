/*
 * Computes the standard reflected CRC-32 of a byte array. The constructor fills a 256-entry lookup
 * table once, and ComputeChecksum then folds each input byte through that table.
 */
using System;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public class Crc32
    {
        readonly uint[] _table;

        /// <summary>
        /// Computes the Checksum of the bytes array
        /// </summary>
        public uint ComputeChecksum(byte[] bytes)
        {
            // The register starts at all ones and is inverted on return, so leading zero bytes
            // still change the result.
            var crc = UInt32.MaxValue;
            for (var i = 0; i < bytes.Length; ++i)
            {
                var index = (byte)(((crc) & 0xff) ^ bytes[i]);
                crc = (crc >> 8) ^ _table[index];
            }
            return ~crc;
        }

        /// <summary>
        /// C'tor, generates the crc table
        /// </summary>
        public Crc32()
        {
            const uint poly = 0xedb88320;
            _table = new uint[256];

            uint temp = 0;
            for (uint i = 0; i < _table.Length; ++i)
            {
                temp = i;
                // Each table entry is index i shifted through the polynomial once per bit, eight
                // times.
                for (var j = 8; j > 0; --j)
                {
                    if ((temp & 1) == 1)
                        temp = (temp >> 1) ^ poly;
                    else
                        temp >>= 1;
                }
                _table[(int)i] = temp;
            }
        }
    }
}
