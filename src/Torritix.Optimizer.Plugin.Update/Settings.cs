/*
 * Holds the update plugin's persisted settings as static items, each read through Get with a
 * default value and metadata. DcfUpdater reads and writes them while it follows the update flow.
 * LockState rebuilds State's metadata so that only its lock flag changes.
 */
using System;
using Torritix.Obviria.Configuration;
using Torritix.Client.Framework.AutoUpdate.Interfaces;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Optimizer.Plugin.Update
{
    /// <summary>
    ///    Plugin settings.
    /// </summary>
    sealed class Settings : Config<Settings>
    {
        /// <summary>
        /// Gets the State
        /// </summary>
        public static ConfigItem<bool> State
        {
            // State's metadata comes from UpdateStateMetadata, so LockState can copy it.
            get { return Get(Default: true, Metadata: UpdateStateMetadata()); }
        }

        /// <summary>
        /// Set by error events and by availability that is not applied automatically; cleared on
        /// None, Unknown or pending reboot.
        /// </summary>
        public static ConfigItem<bool> UpdateAvailable
        {
            get { return Get(Default: false, Metadata: new SettingsMetadata( "For Manually installing updates if true.", new[] { "True", "False" }, false, true, false )); }
        }

        /// <summary>
        /// True from the start of a download until an error or pending reboot clears it.
        /// </summary>
        public static ConfigItem<bool> UpdateInProgress
        {
            get { return Get(Default: false, Metadata: new SettingsMetadata("For Manually installing updates if false.", new[] { "True", "False" }, false, true, false)); }
        }

        public static ConfigItem<bool> AutoApply
        {
            get { return Get(Default: false, Metadata: new SettingsMetadata("Automatically installing updates if true.", new[] { "True", "False" }, false, true, false )); }
        }

        public static ConfigItem<bool> DeferredInstallation
        {
            get { return Get( Default: false, Metadata: new SettingsMetadata( "User has clicked on not now if true.", new[] { "True", "False" }, false, true, false ) ); }
        }

        public static ConfigItem<int> TimeInterval
        {
            get { return Get(Default: 30, Metadata: new SettingsMetadata( "Every 30 days, by default, plugin downloads and verifies manifest and check for updates.")); }
        }

        public static ConfigItem<AutoUpdateStatus> DcfAutoUpdateStatus
        {
            get
            {
                // Written by each status event in DcfUpdater.
                return Get( Default: AutoUpdateStatus.None, Metadata: new SettingsMetadata( "DCF does not maintain the state so we will track this." ) );
            }
        }

        public static ConfigItem<bool> UpdateFromUi
        {
            get { return Get(Default: true, Metadata: new SettingsMetadata("To know request is from UI or from Toast, default value will be false.", new[] { "True", "False" }, false, true, false)); }
        }

        public static ConfigItem<string> UpgradableVersion
        {
            // Empty until an UpdateReadyToInstall status stores the running version here.
            get { return Get( Default: string.Empty, Metadata: new SettingsMetadata( "To keep version info.", new[] { "True", "False" }, false, true, false ) ); }
        }

        public static ConfigItem<DateTime> InstallerUpdateTime
        {
            get { return Get( Default: DateTime.MinValue, Metadata: new SettingsMetadata( "TorritixOptimizer Installer update time" ) ); }
        }

        private static ConfigMetadata UpdateStateMetadata()
        {
            string[] supportedValues = new[] { "True", "False" };
            // Matches the other boolean items except that its fourth flag is false.
            return new SettingsMetadata( "State of Update", supportedValues, false, false, false );
        }

        /// <summary>
        /// Locks the state.
        /// </summary>
        /// <param name="isLocked">if set to <c>true</c> [is locked].</param>
        internal static void LockState( bool isLocked )
        {
            // The cast holds because UpdateStateMetadata always builds a SettingsMetadata.
            SettingsMetadata settingsMetadata = ( SettingsMetadata ) State.Metadata;
            // Copies every field of the current metadata and replaces only the last argument with
            // isLocked.
            SettingsMetadata metadata = new SettingsMetadata( settingsMetadata.Description, settingsMetadata.SupportedValues, settingsMetadata.IsReadOnly, settingsMetadata.IsInternal, isLocked );
            State.Metadata = metadata;
        }
    }
}
