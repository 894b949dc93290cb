using Torritix.Client.Framework.Common;
using Microsoft.Win32;
using NGA.Common.Helpers;
using System;

namespace NGA.TelemetryConsentPlugin
{
    /// <summary>
    /// The telemetry consent's DWORD values under HKEY_LOCAL_MACHINE (<see cref="TelemetryConsentConstants"/>),
    /// and the watcher of the override's key.
    /// </summary>
    internal sealed class TelemetryConsentPluginRegistryHelper : ITelemetryConsentPluginRegistryHelper
    {
        private IRegistryWatcher _registryWatcher;

        /// <inheritdoc />
        public event EventHandler RegistryChangeDetected;

        /// <inheritdoc />
        public bool GetConsentConfirmedRegistry() =>
            RegistryWrapper.LocalMachine.GetRegKeyBoolean(TelemetryConsentConstants.TelemetryRegKey, TelemetryConsentConstants.ConsentConfirmedRegValue, false);

        /// <inheritdoc />
        public void RemoveRegistryKey(string subKeyPath, string element)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKeyPath, true))
            {
                key?.DeleteValue(element, false);
            }
        }

        /// <inheritdoc />
        public int? GetConsentOverrideRegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TelemetryConsentConstants.TelemetryConsentOverridePath))
            {
                return key?.GetValue(TelemetryConsentConstants.ConsentOverrideRegValue) as int?;
            }
        }

        /// <inheritdoc />
        public void UpdateTelemetryConsentRegistry(bool value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TelemetryConsentConstants.TelemetryRegKey))
            {
                key.SetValue(TelemetryConsentConstants.ConsentConfirmedRegValue, value ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        /// <inheritdoc />
        public void CreateRegistryWatcher(string subKeyPath)
        {
            _registryWatcher?.Dispose();
            _registryWatcher = new DisposableRegistryWatcher(subKeyPath);
            _registryWatcher.Changed += (sender, e) => RegistryChangeDetected?.Invoke(this, e);
            _registryWatcher.Start();
        }

        public void Dispose() => _registryWatcher?.Dispose();
    }

    /// <summary>
    /// A <see cref="Torritix.Client.Framework.Common.RegistryWatcher"/> of a key under
    /// HKEY_LOCAL_MACHINE that stops watching when disposed.
    /// </summary>
    internal sealed class DisposableRegistryWatcher : IRegistryWatcher
    {
        public DisposableRegistryWatcher(string subKeyPath)
        {
            RegistryWatcher = new RegistryWatcher(Registry.LocalMachine, subKeyPath);
            RegistryWatcher.Changed += OnChanged;
        }

        /// <inheritdoc />
        public RegistryWatcher RegistryWatcher { get; }

        /// <inheritdoc />
        public event EventHandler Changed;

        /// <inheritdoc />
        public void Start() => RegistryWatcher.Start();

        public void Dispose()
        {
            RegistryWatcher.Changed -= OnChanged;
            RegistryWatcher.Stop();
        }

        private void OnChanged(object sender, EventArgs e) => Changed?.Invoke(this, e);
    }
}
