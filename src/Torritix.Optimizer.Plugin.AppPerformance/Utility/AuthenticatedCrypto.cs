using Torritix.Obviria.Logger;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Torritix.Optimizer.Plugin.AppPerformance.Utility
{
    /// <summary>
    /// A class for authenticated encryption and decryption
    /// </summary>
    internal sealed class AuthenticatedCrypto
    {
        // cipher      := aeSuite
        // cipher.Key  := HMACSHA256(secretKey, CipherDifferedSalt)
        // mac.Key     := HMAC(HMAC(secretKey, MacDifferedSalt))
        // iv          := random(cipher.blockSize / 8)
        // ct          := cipher.Encrypt(iv, pt)
        //
        // returnValue  := cipher || mac.Compute(cipher || iv || ct) || iv || ct

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AuthenticatedCrypto));

        /// <summary>
        /// Salt for mac key
        /// </summary>
        public byte[] MacDifferedSalt { get; set; }

        /// <summary>
        /// Salt for cipher key
        /// </summary>
        public byte[] CipherDifferedSalt { get; set; }

        /// <summary>
        /// Encrypts data with key.
        /// </summary>
        /// <param name="secretKey">The key in bytes</param>
        /// <param name="message">The bytes to be encrypted.</param>
        /// <returns>The encrypted bytes.</returns>
        public byte[] AuthenticatedEncrypt(byte[] secretKey, byte[] message)
        {
            if (secretKey == null || message == null)
            {
                throw new ArgumentNullException();
            }

            if (MacDifferedSalt == null || CipherDifferedSalt == null)
            {
                throw new ArgumentNullException();
            }

            // Keys shorter than 16 bytes are rejected, and decryption applies the same limit.
            if (secretKey.Length < 16)
            {
                throw new ArgumentOutOfRangeException();
            }

            AeCipher aeCipher = AeCipher.Aes256CbcPkcs7;    // Aes256CbcPkcs7
            // Keys of 48 bytes or more select HMACSHA384. The choice is written into the suite
            // bytes, so decryption reads it from the data rather than from the key length.
            AeMac aeMac = secretKey.Length < 48 ? AeMac.HMACSHA256 : AeMac.HMACSHA384;  // HMACSHA256 only has hashKey.Length < 48

            // Two-byte header holding the cipher and MAC ids. It is part of the MAC input, so
            // changing either byte invalidates the tag.
            byte[] aeSuite = new byte[] { (byte)aeCipher, (byte)aeMac };    // cipher

            byte[] cipherText;
            byte[] iv;
            byte[] combinedHash;

            using (HMAC mac = GetMac(aeMac, secretKey))
            {
                using (SymmetricAlgorithm cipher = GetCipher(aeCipher, secretKey))
                {
                    using (ICryptoTransform transform = cipher.CreateEncryptor())
                    {
                        // The IV is read from the same instance that built the encryptor, so it is
                        // the IV the cipher text was produced with.
                        iv = cipher.IV; // iv
                        cipherText = Transform(transform, message, 0, message.Length);  // ct
                    }
                }

                // The MAC input order must stay suite, iv, cipher text; decryption hashes the same
                // bytes in the same order.
                HashAppendData(mac, aeSuite);   // cipher
                HashAppendData(mac, iv);        // iv
                HashAppendData(mac, cipherText);// ct
                combinedHash = GetHashAndReset(mac);    // mac.Compute(cipher || iv || ct)
            }

            // Layout size example with HMACSHA256 and a 20-byte message: 2 + 32 + 16 + 32 (PKCS7
            // pads to two blocks) = 82 bytes. With HMACSHA384 the tag is 48 bytes, giving 98.
            byte[] returnValue = new byte[aeSuite.Length + combinedHash.Length + iv.Length + cipherText.Length];
            int writePos = 0;
            Append(aeSuite, returnValue, ref writePos);     // cipher
            Append(combinedHash, returnValue, ref writePos);    // mac.Compute(cipher || iv || ct)
            Append(iv, returnValue, ref writePos);  // iv
            Append(cipherText, returnValue, ref writePos);  // ct
            return returnValue;     // cipher || mac.Compute(cipher || iv || ct) || iv || ct
        }

        /// <summary>
        /// Decrypts cipher data with key.
        /// </summary>
        /// <param name="secretKey">The key in bytes</param>
        /// <param name="cipherText"></param>
        /// <returns>The decrypted bytes; throws if the data is invalid or was tampered with.</returns>
        public byte[] AuthenticatedDecrypt(byte[] secretKey, byte[] cipherText)
        {
            if (secretKey == null || cipherText == null)
            {
                throw new ArgumentNullException();
            }

            if (MacDifferedSalt == null || CipherDifferedSalt == null)
            {
                throw new ArgumentNullException();
            }

            if (secretKey.Length < 16)
            {
                throw new ArgumentOutOfRangeException();
            }

            // if cipher has no 2-byte length, it must be invalid cipher
            if (cipherText.Length < 2)
            {
                throw new CryptographicException();
            }

            // Suite ids come from the data itself. An unknown value makes GetCipher or GetMac
            // throw CryptographicException before anything else is read.
            AeCipher aeCipher = (AeCipher)cipherText[0];    // cipher
            AeMac aeMac = (AeMac)cipherText[1];

            // The MAC over the suite, iv and cipher text is verified first, then the cipher text
            // is decrypted. Any attempt to tamper with the message will cause an exception.

            using (SymmetricAlgorithm cipher = GetCipher(aeCipher, secretKey))
            {
                using (HMAC mac = GetMac(aeMac, secretKey))
                {

                    int blockSizeInBytes = cipher.BlockSize / 8;
                    int hashSizeInBytes = mac.HashSize / 8;

                    // Offsets with HMACSHA256 and AES: tag at 2, IV at 34, cipher text at 50.
                    int aeSuiteOffset = 2; // sizeof(AeCipher + AeMac)
                    int ivOffset = aeSuiteOffset + hashSizeInBytes;
                    int cipherTextOffset = ivOffset + blockSizeInBytes;
                    int cipherTextLength = cipherText.Length - cipherTextOffset;
                    // At least one cipher block is required, so the shortest accepted input is 66
                    // bytes with HMACSHA256 or 82 with HMACSHA384.
                    int minCipherTextLength = cipherTextOffset + blockSizeInBytes;

                    if (cipherText.Length < minCipherTextLength)
                    {
                        throw new CryptographicException();
                    }

                    HashAppendData(mac, cipherText, 0, aeSuiteOffset); // cipher
                    // Skips the stored tag and hashes the IV and cipher text through to the end of
                    // the input.
                    HashAppendData(mac, cipherText, aeSuiteOffset + hashSizeInBytes, cipherText.Length - hashSizeInBytes - aeSuiteOffset); // iv + ct

                    byte[] combinedHash = GetHashAndReset(mac);

                    // The tag must match before the IV is read or anything is decrypted. A
                    // mismatch throws, and no plaintext is returned.
                    if (!CryptographicEquals(combinedHash, 0, cipherText, aeSuiteOffset, hashSizeInBytes))    // verify against the stored mac
                    {
                        throw new CryptographicException();
                    }

                    byte[] iv = new byte[blockSizeInBytes];
                    Buffer.BlockCopy(cipherText, ivOffset, iv, 0, iv.Length);
                    cipher.IV = iv;

                    using (ICryptoTransform transform = cipher.CreateDecryptor())
                    {
                        return Transform(transform, cipherText, cipherTextOffset, cipherTextLength);
                    }
                }
            }
        }

        /// <summary>
        /// Use cipher transform first
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="input"></param>
        /// <param name="inputOffset"></param>
        /// <param name="inputLength"></param>
        /// <returns></returns>
        private byte[] Transform(ICryptoTransform transform, byte[] input, int inputOffset, int inputLength)
        {
            // A single TransformFinalBlock call is made when the transform allows it; otherwise
            // the data goes through a CryptoStream.
            if (transform.CanTransformMultipleBlocks)
            {
                return transform.TransformFinalBlock(input, inputOffset, inputLength);
            }

            using (var mStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(mStream, transform, CryptoStreamMode.Write))
                {
                    try
                    {
                        cryptoStream.Write(input, inputOffset, inputLength);
                        cryptoStream.FlushFinalBlock();
                    }
                    catch (Exception exc)
                    {
                        _Logger.Error("Failed to write data to crypto stream", exc);

                        // Rethrows after logging, so callers still receive the original exception
                        // type.
                        throw;
                    }

                    byte[] outArray = mStream.ToArray();
                    return outArray;
                }
            }
        }

        private SymmetricAlgorithm GetCipher(AeCipher aeCipher, byte[] secretKey)
        {
            SymmetricAlgorithm cipher;
            if (aeCipher == AeCipher.Aes256CbcPkcs7)
            {
                cipher = Aes.Create();
                cipher.KeySize = 256;
                cipher.Mode = CipherMode.CBC;

                cipher.Padding = PaddingMode.PKCS7;
            }
            else
            {
                throw new CryptographicException();
            }

            // The cipher key is HMACSHA256 of the cipher salt under the secret key, so the secret
            // key never becomes the AES key directly.
            using (HMACSHA256 cipherHmac = new HMACSHA256(secretKey))
            {
                byte[] cipherKey = cipherHmac.ComputeHash(CipherDifferedSalt);
                // A SHA-256 output is 32 bytes, which matches the 256-bit key, so the resize
                // leaves the length unchanged. A different KeySize would truncate the digest or
                // pad it with zero bytes.
                Array.Resize(ref cipherKey, cipher.KeySize / 8);
                cipher.Key = cipherKey;
            }

            return cipher;
        }

        private HMAC GetMac(AeMac aeMac, byte[] secretKey)
        {
            HMAC mac;
            switch (aeMac)
            {
                case AeMac.HMACSHA256:
                    mac = new HMACSHA256();
                    break;
                case AeMac.HMACSHA384:
                    mac = new HMACSHA384();
                    break;
                default:
                    throw new CryptographicException();
            }

            // The MAC key is replaced by the HMAC of the MAC salt under the secret key. The
            // resulting key is 32 bytes for SHA-256 and 48 bytes for SHA-384.
            mac.Key = secretKey;    // Key accepts less than 128-bit (for SHA256)
            byte[] digest = mac.ComputeHash(MacDifferedSalt);
            mac.Key = digest;

            return mac;
        }

        private void Append(byte[] newData, byte[] combinedData, ref int writePos)
        {
            Buffer.BlockCopy(newData, 0, combinedData, writePos, newData.Length);
            writePos += newData.Length;
        }

        /// <summary>
        /// Compare hashcode in constant time to resist timing attacks
        /// </summary>
        /// <param name="a">computed hashcode</param>
        /// <param name="aOffset">start position</param>
        /// <param name="b">received hashcode</param>
        /// <param name="bOffset">start position</param>
        /// <param name="length">The number of bytes to compare</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private bool CryptographicEquals(byte[] a, int aOffset, byte[] b, int bOffset, int length)
        {
            // Returns false when either range runs past its array. Otherwise every byte is
            // visited, whatever the earlier differences. The attributes keep the JIT from inlining
            // or optimizing the loop.
            int result = 0;

            if (a.Length - aOffset < length || b.Length - bOffset < length)
            {
                return false;
            }

            for (int i = 0; i < length; i++)
            {
                result |= a[i + aOffset] - b[i + bOffset];
            }
            return result == 0;
        }

        /// <summary>
        /// No output buffer is passed; only the running hash state is wanted.
        /// </summary>
        private void HashAppendData(HashAlgorithm hash, byte[] data)
        {
            hash.TransformBlock(data, 0, data.Length, null, 0);
        }

        public void HashAppendData(HashAlgorithm hash, byte[] data, int offset, int length)
        {
            hash.TransformBlock(data, offset, length, null, 0);
        }

        public byte[] GetHashAndReset(HashAlgorithm hash)
        {
            // Hash holds a value only after TransformFinalBlock. The empty final block ends the
            // data already appended.
            hash.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
            return hash.Hash;
        }

        /// <summary>
        /// These values are stored in the first byte of every encrypted blob; renumbering them
        /// makes existing data unreadable.
        /// </summary>
        private enum AeCipher : byte
        {
            Unknown = 0,
            Aes256CbcPkcs7 = 1
        }

        /// <summary>
        /// Stored in the second byte of every encrypted blob; the same rule applies.
        /// </summary>
        private enum AeMac : byte
        {
            Unknown = 0,
            HMACSHA256 = 1,
            HMACSHA384 = 2
        }
    }
}
