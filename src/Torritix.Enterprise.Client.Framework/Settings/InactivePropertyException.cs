/*
 * Signals that a settings property is inactive; beyond SettingsException it adds only a Create
 * helper.
 */
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    [ExcludeFromCodeCoverage]
    public sealed class InactivePropertyException : SettingsException
    {
        public InactivePropertyException()
        {
        }

        public InactivePropertyException(string message)
            : base(message)
        {
        }

        public InactivePropertyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Puts the name into the message through string.Format, so the text depends on
        /// SettingsName's string form.
        /// </summary>
        public static InactivePropertyException Create(SettingsName name)
        {
            return new InactivePropertyException(string.Format("Settings property \"{0}\" is inactive", name));
        }
    }
}
