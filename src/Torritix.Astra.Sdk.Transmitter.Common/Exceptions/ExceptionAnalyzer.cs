using System;
using System.Text.RegularExpressions;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>
    /// Keeps tokens out of the exceptions the SDK reports: bearer tokens, shared access signatures
    /// and URL query strings (which carry SAS signatures) are masked.
    /// </summary>
    public static class ExceptionAnalyzer
    {
        private const string Mask = "***";

        private static readonly Regex SensitivePattern = new Regex(
            @"(?<=\bBearer\s+)\S+|(?<=\bSharedAccessSignature\s+)\S+|(?<=https?://[^\s?]*\?)[^\s]+",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Returns the exception itself when neither its message nor an inner message holds a
        /// token; otherwise a new exception of the masked message, with no inner exception.
        /// </summary>
        public static Exception HideSensitiveData(Exception exception)
        {
            if (exception == null)
            {
                return null;
            }

            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (SensitivePattern.IsMatch(e.Message ?? string.Empty))
                {
                    return new Exception(SensitivePattern.Replace(exception.Message ?? string.Empty, Mask));
                }
            }

            return exception;
        }
    }
}
