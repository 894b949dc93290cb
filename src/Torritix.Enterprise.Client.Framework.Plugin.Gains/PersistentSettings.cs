using System.Diagnostics.CodeAnalysis;
using System;
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Configuration;

namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
    /// <summary>
    /// Settings access wrapper class to hold all the persistent settings for SPG Gains
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class PersistentSettings : Config<PersistentSettings>
    {
        /// <summary>
        /// Gets or sets the time of installation permanently
        /// </summary>
        public static ConfigValue<DateTime> InstallationTime
        {
            // DateTime.MinValue is returned when no installation time has been stored, so callers
            // can treat that value as meaning the time was never recorded.
            get { return Get(DateTime.MinValue); }
            // Set persists the value under this property's name, so renaming the property orphans
            // any previously stored installation time.
            set { Set(value); }
        }
       
    }
}
