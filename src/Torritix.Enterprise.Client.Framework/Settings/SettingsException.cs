/*
 * Base exception for the settings errors, so callers can catch inactive, internal and locked
 * property failures with one handler.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    [ExcludeFromCodeCoverage]
    public class SettingsException : Exception
    {
        public SettingsException()
        {
        }

        public SettingsException(string message)
            : base(message)
        {
        }

        public SettingsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
