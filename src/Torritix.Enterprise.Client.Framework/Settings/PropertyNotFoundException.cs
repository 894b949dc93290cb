using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// Thrown for a settings name that no plugin holds (yet).
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class PropertyNotFoundException : SettingsException
    {
        public PropertyNotFoundException()
        {
        }

        public PropertyNotFoundException(string message)
            : base(message)
        {
        }

        public PropertyNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public static PropertyNotFoundException Create(SettingsName name)
        {
            return new PropertyNotFoundException(string.Format("Settings property \"{0}\" is not found", name));
        }
    }
}
