/*
 * Reads and writes .dpx files holding a UTF-8 string that is NUL-terminated and then encrypted.
 * Save always writes the authenticated CBC+MAC format with the version-2 key; Load tries that
 * format first and falls back to plain CBC decryption with the version-1 key, so both formats are
 * readable. Every failure is logged and reported as false rather than thrown.
 */
using Torritix.Obviria.Logger;
using LorveVan;
using System;
using System.IO;
using System.Text;

namespace Torritix.Optimizer.Plugin.AppPerformance.Utility
{
    /// <summary>
    /// Dpx management
    /// </summary>
    internal sealed class DpxFile : IDpxFile
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DpxFile));
        private const string DPX_EXTENSION = ".dpx";
        private static readonly IPathValidator _PathValidator = new PathValidator();

        /// <summary>
        /// Load the DPX file and return decrypted content
        /// </summary>
        /// <param name="file">File path</param>
        /// <param name="content">Decrypted content</param>
        /// <returns>Status for success or failed</returns>
        public bool Load(string file, out string content)
        {
            content = null;

            // The extension check is case-sensitive, so "profile.DPX" is rejected.
            if (string.IsNullOrEmpty(file) || !file.EndsWith(DPX_EXTENSION))
            {
                _Logger.Warn("Load: Invalid input file path " + file);
                return false;
            }

            try
            {
                if (!_PathValidator.ValidateExistedFilePath(file, out var validPath, true))
                {
                    _Logger.Warn("Load: File " + file + " is not valid");
                    return false;
                }

                byte[] encData = File.ReadAllBytes(validPath);

                // Data not in the MAC format makes this return false, and the plain CBC decryptor
                // with the version-1 key is tried next.
                if (!Crypt.DecryptDataWithCBC_MAC(encData, GetSecurityData(DpxVersions.DpxVersion2), out byte[] unencData))
                {
                    if (!Crypt.DecryptDataWithCBC(encData, GetSecurityData(DpxVersions.DpxVersion1), out unencData))
                    {
                        _Logger.Error("Load: " + file + " cannot be decrypted.");
                        return false;
                    }
                }

                content = Encoding.UTF8.GetString(unencData);

                // Keeps text up to the last NUL written by Save, dropping any trailing bytes after
                // it; if there is no NUL, LastIndexOf returns -1, Substring throws and Load
                // returns false.
                content = content.Substring(0, content.LastIndexOf('\0'));
            }
            catch (Exception exc)
            {
                _Logger.Error("Load: Failed to read " + file, exc);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Save the content to DPX file
        /// </summary>
        /// <param name="file">File path</param>
        /// <param name="content">Content</param>
        /// <returns>Status for success or failed</returns>
        public bool Save(string file, string content)
        {
            if (string.IsNullOrEmpty(file) || !file.EndsWith(DPX_EXTENSION))
            {
                _Logger.Warn("Save: Invalid output file path " + file);
                return false;
            }

            if (string.IsNullOrEmpty(content))
            {
                _Logger.Warn("Save: Empty content for output file path " + file);
                return false;
            }

            try
            {
                byte[] unencData = Encoding.UTF8.GetBytes(content);

                // The added NUL is the terminator Load searches for. Worked size: "ab" becomes 3
                // bytes, PKCS7 pads to 16, and the file holds 2 suite bytes, a 32-byte HMACSHA256
                // tag, a 16-byte IV and 16 ciphertext bytes, 66 in all.
                Array.Resize(ref unencData, unencData.Length + 1);    // append eos char '\0'
                unencData[unencData.Length - 1] = 0x0; // eof = 0

                if (!Crypt.EncryptDataWithCBC_MAC(unencData, GetSecurityData(DpxVersions.DpxVersion2),
                    out var encryptedData))
                {
                    _Logger.Error("Save: " + file + " cannot be encrypted.");
                    return false;
                }

                // The path is validated only after encryption succeeds, so nothing is written if
                // either step fails.
                if (!_PathValidator.ValidatePath(file, out var validPath, true))
                {
                    _Logger.Warn("Save: File " + file + " is not valid");
                    return false;
                }

                File.WriteAllBytes(validPath, encryptedData);
            }
            catch (Exception exc)
            {
                _Logger.Error("Save: Failed to read " + file, exc);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Version 1 returns the 7-byte key as is; version 2 returns it repeated three times, 21
        /// bytes, which clears AuthenticatedCrypto's 16-byte minimum and stays under 48, so
        /// HMACSHA256 is chosen. Any other value returns null.
        /// </summary>
        private byte[] GetSecurityData(DpxVersions ver)
        {
            byte[] encKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            if (ver == DpxVersions.DpxVersion1)
            {
                return encKey;
            }
            else if (ver == DpxVersions.DpxVersion2)
            {
                byte[] newEncKey = new byte[encKey.Length * 3];
                Buffer.BlockCopy(encKey, 0, newEncKey, 0, encKey.Length);
                Buffer.BlockCopy(encKey, 0, newEncKey, encKey.Length, encKey.Length);
                Buffer.BlockCopy(encKey, 0, newEncKey, encKey.Length * 2, encKey.Length);

                return newEncKey;
            }

            return null;
        }
    }
}
