using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Conversions that <see cref="Convert"/> lacks.
    /// </summary>
    public static class ConvertEx
    {
        /// <summary>
        /// Turns a string of hex digit pairs ("0aFF") into its bytes; an empty string gives no bytes.
        /// </summary>
        public static byte[] HexStringDecode(String hex)
        {
            if (hex == null)
            {
                throw new ArgumentNullException(nameof(hex));
            }
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("A hex string needs an even number of digits.");
            }

            var bytes = new byte[hex.Length / 2];
            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = Convert.ToByte(hex.Substring(index * 2, 2), 16);
            }
            return bytes;
        }
    }
}
