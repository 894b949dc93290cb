using System;

namespace Torritix.Client.Framework.Common.Exceptions
{
    /// <summary>
    /// A path to be written leads elsewhere (a symbolic link or junction along it), which could
    /// make the write land where an attacker chose.
    /// </summary>
    public class RedirectionDetectionException : Exception
    {
        public RedirectionDetectionException(string message) : base(message)
        {
        }
    }
}
