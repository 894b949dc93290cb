/*
 * Defines a settings exception for unsupported values, with the usual three exception constructors
 * passing through to SettingsException. The class is excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    [ExcludeFromCodeCoverage]
    public sealed class UnsupportedValueException : SettingsException
    {
        public UnsupportedValueException() { }


        public UnsupportedValueException(string message) : base(message) { }


        public UnsupportedValueException(string message, Exception innerException) : base(message, innerException) { }
    }
}
