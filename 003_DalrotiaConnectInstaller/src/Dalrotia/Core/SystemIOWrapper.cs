/*
 * Hashes a file's whole contents with MD5 and returns lowercase hex, 32 characters for any
 * readable file.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Dalrotia.Core {
    public static class SystemIOWrapper {
        public static string SafeGetMd5(string file) {
            try
            {
                byte[] data = File.ReadAllBytes(file);
                using (MD5 md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(data).Select(x => x.ToString("x2")).ToArray());
                }
            }
            catch
            {
                // Any failure, such as a missing or unreadable file, gives an empty string instead
                // of an exception.
                return string.Empty;
            }
        }
    }
}
