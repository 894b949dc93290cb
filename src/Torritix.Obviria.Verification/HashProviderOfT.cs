/*
 * Checks a file's bytes against an expected hex digest, using whichever hash algorithm type is
 * given as T.
 */
namespace Torritix.Obviria.Verification
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    internal static class HashProvider<T>
        where T : HashAlgorithm, new()
    {
        private static string GetHashString(string path)
        {
            using var stream = new StreamReader(path);
            using var algorithm = new T();
            // Reads the raw underlying stream, so text decoding never alters the hashed bytes.
            var hash = algorithm.ComputeHash(stream.BaseStream);
            // BitConverter yields uppercase pairs like "0A-FF"; removing the dashes gives "0AFF".
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }

        internal static bool Verify(string expected, string path)
        {
            string actual = HashProvider<T>.GetHashString(path);
            // Ignoring case lets lowercase expected digests match.
            return string.Equals(expected, actual, StringComparison.OrdinalIgnoreCase);
        }
    }
}
