/*
 * Carries the name and metadata of a settings item whose metadata has changed; only code in this
 * assembly can create it, through the internal constructor.
 */
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using System;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    public class MetadataChangedEventArgs : EventArgs
    {
        public SettingsName Name
        {
            get;
        }

        public SettingsBaseItemMetadata Metadata
        {
            get;
        }

        internal MetadataChangedEventArgs(SettingsName name, SettingsBaseItemMetadata metadata)
        {
            Name = name;
            Metadata = metadata;
        }
    }
}
