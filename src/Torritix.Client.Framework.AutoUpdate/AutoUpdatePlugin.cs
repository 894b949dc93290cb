using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.AutoUpdate.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Security;
using Torritix.GalveVex.Sdk.Common;

namespace Torritix.Client.Framework.AutoUpdate
{
    /// <summary>
    /// The auto-update plugin of an agent. A product registers its update server: each check
    /// downloads the manifest DLL, which must be signed by a signer the agents trust
    /// (<see cref="CommonValues"/>), and reads its JSON; a version above the running program's is an
    /// update. Its package is downloaded beside the manifest, verified the same way, verified again
    /// right before it runs, and succeeds when it exits with 0 (or 3010, reboot required). Steps run
    /// one at a time on the plugin's own thread.
    /// </summary>
    public sealed class AutoUpdatePlugin : IAgentPlugin, IAutoUpdate, IDisposable
    {
        /// <summary>The longest period a timer takes, in milliseconds.</summary>
        private const long MaxTimerPeriod = 0xfffffffe;

        private static readonly string[] _CertificateStores = { CommonValues.TorritixTrustCertificateStore };

        private readonly ILog _log;
        private readonly object _sync = new object();
        private Task _queue = Task.FromResult(true);
        private Timer _pollTimer;
        private string _url;
        private string _manifestDllName;
        private SslCertVerifier _sslCertVerifier;
        private JsonSigningManifestDllVerifier _manifestVerifier;
        private PeAuthenticodeVerifier _fileVerifier;
        private Manifest _available;
        private string _package;

        public AutoUpdatePlugin(IAgent agent)
        {
            _log = agent.CreateLogger("AutoUpdate", typeof(AutoUpdatePlugin));
            string folder = Path.Combine(agent.AgentDataDirectory ?? Path.GetTempPath(), "AutoUpdate");
            Settings = new AutoUpdateSettings
            {
                ManifestDownloadsDirectory = Path.Combine(folder, "ManifestDownloads"),
                DependencyExtractionDirectory = Path.Combine(folder, "AUDependencies"),
                InstallerDownloadsDirectory = Path.Combine(folder, "InstallerDownloads")
            };
        }

        public event EventHandler<IAutoUpdateStatusArgs> AutoUpdateStatusEvent;

        public event EventHandler<IAutoUpdateErrorArgs> AutoUpdateErrorEvent;

        public bool EnableTriggeredStates { get; set; }

        public int PollingInterval { get; set; }

        public int InitialCheckForUpdateDelay { get; set; }

        public AutoUpdateSettings Settings { get; }

        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo { PluginName = nameof(AutoUpdatePlugin), PluginGuid = new Guid("{5D0E8B7A-2C4F-4E19-9B63-7A1F0C3D2E58}"), PluginVersion = "1.0", PluginEnabled = true };
        }

        public void OnStartPlugin()
        {
        }

        public void OnStopPlugin()
        {
            _pollTimer?.Dispose();
        }

        public void Dispose()
        {
            _pollTimer?.Dispose();
        }

        public void RegisterForUpdates(string registrationName, string url, string manifestDllName, SslCertVerifier sslCertVerifier, JsonSigningManifestDllVerifier manifestVerifier, PeAuthenticodeVerifier fileVerifier)
        {
            _url = url.TrimEnd('/') + "/";
            _manifestDllName = manifestDllName;
            _sslCertVerifier = sslCertVerifier;
            _manifestVerifier = manifestVerifier;
            _fileVerifier = fileVerifier;
            _log.Info($"{registrationName}: updates from {_url}{manifestDllName}, first check in {InitialCheckForUpdateDelay} s");
            Enqueue(() => Raise(AutoUpdateStatus.Initialized));
            long period = PollingInterval * 1000L;
            _pollTimer?.Dispose();
            _pollTimer = new Timer(state => RaiseTrigger(StateTrigger.CheckForUpdateRequested), null, InitialCheckForUpdateDelay * 1000L, period > MaxTimerPeriod ? Timeout.Infinite : period);
        }

        public void RaiseTrigger(StateTrigger trigger)
        {
            Enqueue(() => Run(trigger));
        }

        private void Enqueue(Action step)
        {
            lock (_sync)
            {
                _queue = _queue.ContinueWith(previous => step(), TaskScheduler.Default);
            }
        }

        private void Run(StateTrigger trigger)
        {
            if (_url == null)
            {
                _log.Warning($"{trigger} before any registration is ignored");
                return;
            }

            _log.Info($"{trigger}");
            switch (trigger)
            {
                case StateTrigger.CheckForUpdateRequested:
                    if (Step(AutoUpdateError.AutoUpdateCheck, Check) && _available != null && !EnableTriggeredStates)
                    {
                        goto case StateTrigger.DownloadAndInstallRequested;
                    }

                    break;

                case StateTrigger.DownloadAndInstallRequested:
                    if (_available == null && !(Step(AutoUpdateError.AutoUpdateCheck, Check) && _available != null))
                    {
                        break;
                    }

                    if (Step(AutoUpdateError.Download, Download) && !EnableTriggeredStates)
                    {
                        goto case StateTrigger.InstallRequested;
                    }

                    break;

                case StateTrigger.InstallRequested:
                    Step(AutoUpdateError.Install, Install);
                    break;
            }
        }

        /// <summary>Runs the step; a failure is logged and raised as the error (a timeout as TimeOut).</summary>
        private bool Step(AutoUpdateError error, Action step)
        {
            try
            {
                step();
                return true;
            }
            catch (Exception e)
            {
                _log.Error(e, $"{error} failed");
                Raise(e is WebException web && web.Status == WebExceptionStatus.Timeout ? AutoUpdateError.TimeOut : error);
                return false;
            }
        }

        private void Check()
        {
            string file = Download(_manifestDllName, Settings.ManifestDownloadsDirectory);
            string json = _manifestVerifier.ReadManifest(file, _CertificateStores, CommonValues.ValidCertificateHashes, out string refusal);
            if (json == null)
            {
                throw new InvalidDataException($"The manifest {file} is refused: {refusal}");
            }

            Manifest manifest;
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                manifest = (Manifest)new DataContractJsonSerializer(typeof(Manifest)).ReadObject(stream);
            }

            Version running = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
            _log.Info($"The manifest offers {manifest.Version} ({manifest.Installer}), {running} runs");
            _available = new Version(manifest.Version) > running ? manifest : null;
            Raise(_available != null ? AutoUpdateStatus.UpdateAvailable : AutoUpdateStatus.Initialized);
        }

        private void Download()
        {
            _package = null;
            string file = Download(_available.Installer, Settings.InstallerDownloadsDirectory);
            Verify(file);
            _package = file;
            Raise(AutoUpdateStatus.DownValidated);
            Raise(AutoUpdateStatus.UpdateReadyToInstall);
        }

        private void Install()
        {
            if (_package == null)
            {
                throw new InvalidOperationException("No package is downloaded");
            }

            // The file waited for the trigger: it is checked again right before it runs.
            Verify(_package);
            using (Process installer = Process.Start(new ProcessStartInfo(_package) { UseShellExecute = false }))
            {
                installer.WaitForExit();
                _log.Info($"{_package} exited with {installer.ExitCode}");
                if (installer.ExitCode != 0 && installer.ExitCode != 3010)
                {
                    throw new InvalidOperationException($"The package failed with {installer.ExitCode}");
                }
            }

            _available = null;
            _package = null;
            Raise(AutoUpdateStatus.UpdateInstalledPendingReboot);
        }

        private void Verify(string file)
        {
            string refusal = _fileVerifier.GetRefusal(file, _CertificateStores, CommonValues.ValidCertificateHashes);
            if (refusal != null)
            {
                File.Delete(file);
                throw new InvalidDataException($"The package {file} is refused: {refusal}");
            }
        }

        /// <summary>Downloads url/name into the folder; https answers must pass the TLS check.</summary>
        private string Download(string name, string folder)
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Path.GetFileName(name));
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(_url), name));
            request.ServerCertificateValidationCallback = _sslCertVerifier.Verify;
            using (WebResponse response = request.GetResponse())
            using (Stream body = response.GetResponseStream())
            using (FileStream output = File.Create(file))
            {
                body.CopyTo(output);
            }

            _log.Info($"Downloaded {request.RequestUri} to {file}");
            return file;
        }

        private void Raise(AutoUpdateStatus status)
        {
            _log.Info($"Status {status}");
            AutoUpdateStatusEvent?.Invoke(this, new StatusArgs { Status = status });
        }

        private void Raise(AutoUpdateError error)
        {
            AutoUpdateErrorEvent?.Invoke(this, new ErrorArgs { Error = error });
        }

        private sealed class StatusArgs : EventArgs, IAutoUpdateStatusArgs
        {
            public AutoUpdateStatus Status { get; set; }
        }

        private sealed class ErrorArgs : EventArgs, IAutoUpdateErrorArgs
        {
            public AutoUpdateError Error { get; set; }
        }

        /// <summary>The manifest's JSON: the version offered and the package's file name.</summary>
        [DataContract]
        private sealed class Manifest
        {
            [DataMember]
            public string Version { get; set; }

            [DataMember]
            public string Installer { get; set; }
        }
    }
}
