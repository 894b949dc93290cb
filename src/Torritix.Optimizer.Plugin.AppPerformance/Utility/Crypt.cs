/*
 * Wraps AuthenticatedCrypto and a plain AES-CBC decryptor behind methods that return true on
 * success and hand back the result through an out parameter. The two CBC_MAC methods build a fresh
 * AuthenticatedCrypto per call with the same static salts, so data encrypted by one is decrypted
 * by the other given the same key. Exceptions are logged and turned into a false return, leaving
 * the out value null.
 */
using Torritix.Obviria.Logger;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Torritix.Optimizer.Plugin.AppPerformance.Utility
{
    /// <summary>
    /// Crypt wrapper
    /// </summary>
    internal sealed class Crypt
    {
        /// <summary>
        /// These salts feed the MAC and cipher key derivation; changing either makes all earlier
        /// encrypted data fail MAC verification.
        /// </summary>
        private static readonly byte[] _MacDifferedSalt = { 0x00, 0x00, 0x00, 0x00 };
        private static readonly byte[] _CipherDifferedSalt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Crypt));

        /// <summary>
        /// Encrypt the plain data with Cipher Block Chaining (CBC) mode + Message Authentication Code (MAC)
        /// </summary>
        /// <param name="plainData"></param>
        /// <param name="secretKey"></param>
        /// <param name="cipherData"></param>
        /// <returns></returns>
        public static bool EncryptDataWithCBC_MAC(byte[] plainData, byte[] secretKey, out byte[] cipherData)
        {
            // Despite its name, this flag is true only after encryption succeeds.
            bool err = false;
            cipherData = null;
            // Empty arrays are rejected here because AuthenticatedCrypto only checks for null;
            // keys shorter than 16 bytes still reach it and throw ArgumentOutOfRangeException,
            // which the catch turns into false.
            if (plainData == null || plainData.Length == 0 || secretKey == null || secretKey.Length == 0)
            {
                _Logger.Error("EncryptData: Invalid parameter");
                return err;
            }

            try
            {
                var crypto = new AuthenticatedCrypto
                {
                    CipherDifferedSalt = _CipherDifferedSalt,
                    MacDifferedSalt = _MacDifferedSalt
                };

                cipherData = crypto.AuthenticatedEncrypt(secretKey, plainData);

                err = true;
            }
            catch (Exception exc)
            {
                _Logger.Debug("Failed to encrypt data", exc);
            }

            return err;
        }

        /// <summary>
        /// Decrypt with CBC + MAC
        /// </summary>
        /// <param name="cipherData"></param>
        /// <param name="secretKey"></param>
        /// <param name="plainData"></param>
        /// <returns></returns>
        public static bool DecryptDataWithCBC_MAC(byte[] cipherData, byte[] secretKey, out byte[] plainData)
        {
            bool err = false;
            plainData = null;
            if (cipherData == null || cipherData.Length == 0 || secretKey == null || secretKey.Length == 0)
            {
                _Logger.Error("DecryptData: Invalid parameter");
                return err;
            }

            try
            {
                var crypto = new AuthenticatedCrypto
                {
                    CipherDifferedSalt = _CipherDifferedSalt,
                    MacDifferedSalt = _MacDifferedSalt
                };

                // A MAC mismatch, an unknown suite byte or a too-short buffer throws
                // CryptographicException, so tampered or foreign data returns false.
                plainData = crypto.AuthenticatedDecrypt(secretKey, cipherData);

                err = true;
            }
            catch (Exception exc)
            {
                _Logger.Debug("Failed to decrypt data", exc);
            }

            return err;
        }

        /// <summary>
        /// Decrypt with CBC
        /// </summary>
        /// <param name="cipherData"></param>
        /// <param name="secretKey"></param>
        /// <param name="plainData"></param>
        /// <returns></returns>
        public static bool DecryptDataWithCBC(byte[] cipherData, byte[] secretKey, out byte[] plainData)
        {
            bool err = false;
            plainData = null;
            if (cipherData == null || cipherData.Length == 0 || secretKey == null || secretKey.Length == 0)
            {
                _Logger.Error("DecryptData: Invalid parameter");
                return err;
            }

            // Unlike the CBC_MAC pair, this path has no suite header or MAC: the whole buffer is
            // ciphertext, decrypted under a SHA-256 hash of the key with a zero-filled one-block
            // IV.
            using (AesCng aesAlg = new AesCng())
            {
                aesAlg.Key = ConvertToHashKey(secretKey);
                aesAlg.IV = new Byte[aesAlg.BlockSize / 8];
                aesAlg.Mode = CipherMode.CBC;
                // With no padding, every decrypted byte is kept, including filler at the end, and
                // input whose length is not a multiple of the 16-byte block makes FlushFinalBlock
                // throw, which is caught below.
                aesAlg.Padding = PaddingMode.None;

                using (MemoryStream decMStream = new MemoryStream())
                {
                    using (CryptoStream decCStream = new CryptoStream(decMStream, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        try
                        {
                            decCStream.Write(cipherData, 0, cipherData.Length);
                            decCStream.FlushFinalBlock();

                            plainData = decMStream.ToArray();

                            err = true;
                        }
                        catch (Exception exc)
                        {
                            _Logger.Debug("DecryptData: Failed to decrypt data", exc);
                        }
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// SHA-256 always yields 32 bytes, matching a 256-bit AES key, so any non-empty key works;
        /// e.g. a 7-byte key becomes a 32-byte AES key.
        /// </summary>
        private static byte[] ConvertToHashKey(byte[] password)
        {
            byte[] hashString = null;
            using (var sha256 = new SHA256Cng())
            {
                try
                {
                    hashString = sha256.ComputeHash(password);
                }
                catch (Exception exc)
                {
                    _Logger.Debug("ConvertToHashKey:  Failed to convert password to hashKey", exc);
                }
            }

            return hashString;
        }
    }
}
