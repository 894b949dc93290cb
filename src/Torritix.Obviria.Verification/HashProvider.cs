/*
 * Hashes a file's bytes into an uppercase hex string with no separators and compares it to an
 * expected string, ignoring case. HashProvider lets the caller choose the algorithm through a
 * factory, while Md5Hash always uses MD5.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Torritix.Obviria.Verification
{
    internal static class HashProvider
    {
        public static String ComputeHash(String path, Func<HashAlgorithm> algorithmFactory)
        {
            using (HashAlgorithm hashAlgorithm = algorithmFactory.Invoke())
            using (FileStream stream = File.OpenRead(path))
            {
                Byte[] hashBuffer = hashAlgorithm.ComputeHash(stream);

                // BitConverter yields "AB-01"-style text, so the bytes 0xAB, 0x01 become "AB01".
                return BitConverter.ToString(hashBuffer).Replace("-", String.Empty);
            }
        }

        internal static Boolean Verify(String expected, String path, Func<HashAlgorithm> algorithmFactory)
        {
            String computed = ComputeHash(path, algorithmFactory);

            // Ordinal ignore-case comparison lets lowercase expected hex match; a null expected
            // value compares unequal.
            return String.Equals(expected, computed, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class Md5Hash
    {
        public static string GetMD5HashString(String path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                using (MD5 md5 = MD5.Create())
                {
                    // Hashes the reader's BaseStream directly, so the bytes are read raw and never
                    // decoded as text.
                    Byte[] hashBuffer = md5.ComputeHash(reader.BaseStream);
                    return BitConverter.ToString(hashBuffer).Replace("-", String.Empty);
                }
            }
        }

        public static bool Verify(string expected, string path)
        {
            string computed = GetMD5HashString(path);

            return String.Equals(expected, computed, StringComparison.OrdinalIgnoreCase);
        }
    }
}
