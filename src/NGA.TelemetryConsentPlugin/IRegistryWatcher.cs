using Torritix.Client.Framework.Common;
using System;

namespace NGA.TelemetryConsentPlugin
{
    /// <summary>
    /// This interface is for the RegistryWatcher instance that we will be using. We will be extending the original RegistryWatcher class to make it disposable so
    /// we can handle the EventHandlers within the Dispose function.
    /// </summary>
    internal interface IRegistryWatcher : IDisposable
    {
        /// <summary>
        /// Underlying registry watcher, wrapped to make it disposable so the event handlers can be registered and unregistered in the Dispose method
        /// </summary>
        RegistryWatcher RegistryWatcher { get; }

        /// <summary>
        /// This function will start the registryWatcher with the defined registryKey
        /// </summary>
        void Start();

        /// <summary>
        /// This event will be called when the registry key changes. We will need to register and unregister this event in the Dispose method
        /// </summary>
        event EventHandler Changed;
    }
}
