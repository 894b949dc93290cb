/*
 * Copies each character of a string into a new SecureString, returning null for null input and an
 * empty SecureString for an empty string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security;

namespace Torritix.Astra.Sdk.Transmitter.Common.Helper
{
    [ExcludeFromCodeCoverage]
    public static class StringExtension
    {
        public static SecureString ToSecureString(this string plainString)
        {
            if (plainString == null) return null;

            var secureString = new SecureString();

            foreach (char c in plainString)
                secureString.AppendChar(c);

            return secureString;
        }
    }
}
