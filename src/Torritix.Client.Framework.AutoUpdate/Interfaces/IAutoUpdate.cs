using System;
using Torritix.Client.Framework.Security;

namespace Torritix.Client.Framework.AutoUpdate.Interfaces
{
    /// <summary>
    /// The framework's auto-update plugin, as a product's plugin finds it through its agent.
    /// </summary>
    public interface IAutoUpdate
    {
        /// <summary>Raised on the plugin's own thread as the update goes from state to state.</summary>
        event EventHandler<IAutoUpdateStatusArgs> AutoUpdateStatusEvent;

        /// <summary>Raised on the plugin's own thread when a step fails.</summary>
        event EventHandler<IAutoUpdateErrorArgs> AutoUpdateErrorEvent;

        /// <summary>
        /// When true, a found update waits for <see cref="StateTrigger.DownloadAndInstallRequested"/>
        /// and a downloaded one for <see cref="StateTrigger.InstallRequested"/>; else each step
        /// follows the previous one. True also tells that a registration was made.
        /// </summary>
        bool EnableTriggeredStates { get; set; }

        /// <summary>Seconds between two checks; beyond the timer's range checks run only when triggered.</summary>
        int PollingInterval { get; set; }

        /// <summary>Seconds from the registration to the first check.</summary>
        int InitialCheckForUpdateDelay { get; set; }

        AutoUpdateSettings Settings { get; }

        /// <summary>
        /// Registers for the updates at the URL: the signed manifest DLL is url/manifestDllName and
        /// the package the manifest names lies beside it. Raises Initialized, then checks after
        /// <see cref="InitialCheckForUpdateDelay"/> and every <see cref="PollingInterval"/>.
        /// </summary>
        void RegisterForUpdates(string registrationName, string url, string manifestDllName, SslCertVerifier sslCertVerifier, JsonSigningManifestDllVerifier manifestVerifier, PeAuthenticodeVerifier fileVerifier);

        /// <summary>Queues the step; returns at once.</summary>
        void RaiseTrigger(StateTrigger trigger);
    }

    /// <summary>Where the plugin keeps what it downloads.</summary>
    public class AutoUpdateSettings
    {
        public string ManifestDownloadsDirectory { get; set; }

        public string DependencyExtractionDirectory { get; set; }

        public string InstallerDownloadsDirectory { get; set; }
    }

    public interface IAutoUpdateStatusArgs
    {
        AutoUpdateStatus Status { get; }
    }

    public interface IAutoUpdateErrorArgs
    {
        AutoUpdateError Error { get; }
    }

    public enum AutoUpdateStatus
    {
        None,

        /// <summary>Registered, or a check found nothing newer.</summary>
        Initialized,

        /// <summary>The verified manifest names a newer version.</summary>
        UpdateAvailable,

        /// <summary>The package is downloaded and its signature verified.</summary>
        DownValidated,

        UpdateReadyToInstall,

        /// <summary>The package ran and succeeded; the new version takes over after a restart.</summary>
        UpdateInstalledPendingReboot
    }

    public enum AutoUpdateError
    {
        None,
        Unknown,

        /// <summary>The server did not answer in time.</summary>
        TimeOut,

        /// <summary>The manifest could not be had or was refused.</summary>
        AutoUpdateCheck,

        /// <summary>The package could not be had or was refused.</summary>
        Download,

        /// <summary>The package was refused before it ran, or failed.</summary>
        Install,
        BaseScanCheck
    }

    public enum StateTrigger
    {
        CheckForUpdateRequested,
        DownloadAndInstallRequested,
        InstallRequested
    }
}
