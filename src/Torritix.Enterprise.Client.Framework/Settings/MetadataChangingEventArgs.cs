/*
 * Carries a settings item's name and metadata for a change about to happen, plus the Cancel flag
 * from CancelEventArgs that a handler can set; only this assembly can construct it.
 */
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using System.ComponentModel;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    public class MetadataChangingEventArgs : CancelEventArgs
    {
        public SettingsName Name
        {
            get;
        }

        public SettingsBaseItemMetadata Metadata
        {
            get;
        }

        internal MetadataChangingEventArgs(SettingsName name, SettingsBaseItemMetadata metadata)
        {
            Name = name;
            Metadata = metadata;
        }
    }
}
