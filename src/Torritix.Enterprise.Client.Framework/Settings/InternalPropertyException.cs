/*
 * Signals that access to an internal settings property was denied, as a SettingsException subtype
 * that callers can catch on its own.
 */
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    [ExcludeFromCodeCoverage]
    public sealed class InternalPropertyException : SettingsException
    {
        public InternalPropertyException()
        {
        }

        public InternalPropertyException(string message)
            : base(message)
        {
        }

        public InternalPropertyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Puts the name into the message through string.Format, so the text depends on
        /// SettingsName's string form.
        /// </summary>
        public static InternalPropertyException Create(SettingsName name)
        {
            return new InternalPropertyException(string.Format("Access to internal settings property \"{0}\" is denied", name));
        }
    }
}
