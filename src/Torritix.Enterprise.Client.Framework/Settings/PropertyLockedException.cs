/*
 * Signals an attempt to change a locked settings property, as a SettingsException subtype that
 * callers can catch on its own.
 */
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    [ExcludeFromCodeCoverage]
    public sealed class PropertyLockedException : SettingsException
    {
        public PropertyLockedException()
        {
        }

        public PropertyLockedException(string message)
            : base(message)
        {
        }

        public PropertyLockedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Puts the name into the message through string.Format, so the text depends on
        /// SettingsName's string form.
        /// </summary>
        public static PropertyLockedException Create(SettingsName name)
        {
            return new PropertyLockedException(string.Format("Settings property \"{0}\" is locked and cannot be changed", name));
        }
    }
}
