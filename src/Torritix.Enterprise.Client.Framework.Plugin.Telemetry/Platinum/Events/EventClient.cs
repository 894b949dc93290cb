/*
 * Wraps one process-wide queue message client behind static delegates that log events, pings and
 * heartbeats. Initialize builds a message client configuration from PlatinumConfig, validates it,
 * records an optional exception callback and calls Restart, which stops the current client,
 * fetches a new one, attaches the handler and starts it. ResetClientProxy selects the endpoint
 * proxy again and restarts only when it has changed. ResetClientProxyForProxyFailed counts
 * failures before turning proxy use off. The logging delegates read _Client at call time, so
 * Initialize must run before any of them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Pla.P1.MessageClient;
using Torritix.Pla.P1.MessageClient.Exceptions;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.Events
{
    /// <summary>
    /// Platinum Event Client
    /// </summary>
    internal class EventClient : PlatinumClient
    {
        #region Private Fields

        /// <summary>
        /// Restart obtains every client through this delegate, passing the current configuration
        /// and DecryptCallback.
        /// </summary>
        private static readonly Func<MessageClientConfiguration, Func<string, string>, QueueMessageClient> _GetInstance = QueueMessageClient.GetInstance;

        private static readonly Action Start = () =>
        {
            if (_Client == null) { return; }
            _Client.ScheduleStart();
        };

        /// <summary>
        /// Stops and clears the current client but does not dispose it. It does nothing before the
        /// first client exists, which lets Restart run during the first Initialize.
        /// </summary>
        private static readonly Action Stop = () =>
        {
            if (_Client == null) { return; }
            _Client.ScheduleStop();
            _Client.Clear();
        };

        /// <summary>
        /// Both fields are static, so every caller in the process shares one client and one
        /// configuration.
        /// </summary>
        private static QueueMessageClient _Client;
        private static MessageClientConfiguration _Configuration;
        private const int SixtySecondTimeout = 60;

        /// <summary>
        /// Set only when Initialize receives a callback; a later Initialize with a null callback
        /// keeps the earlier handler, and Restart attaches it to each new client.
        /// </summary>
        private static QueueMessageClient.ExceptionEventHandler _ExceptionHandler;

        #endregion

        #region Public Properties
        
        /// <summary>
        /// Stops, clears and then disposes the client, in that order; does nothing before
        /// Initialize has produced a client.
        /// </summary>
        public static readonly Action Dispose = () =>
        {
            if (_Client == null) { return; }
            _Client.ScheduleStop();
            _Client.Clear();
            _Client.Dispose();
        };

        #endregion

        #region Client Methods

        /// <summary>
        /// Each delegate forwards to whatever _Client holds at call time, so after Restart it
        /// reaches the new instance. None checks _Client for null, so a client must exist first.
        /// </summary>
        public static Func<string, Task> LogEventAsync =
            async (string tag) =>
            {
                await _Client.LogEventAsync(tag).ConfigureAwait(false);
            };

        public static Func<string, List<KeyValuePair<string, string>>, Task> LogEventWithKeyValueAsync =
            async (string tag, List<KeyValuePair<string, string>> pairs) =>
            {
                await _Client.LogEventAsync(tag, pairs).ConfigureAwait(false);
            };

        public static Func<string, bool, Task> LogEventWithStateAsync =
            async (string tag, bool state) =>
            {
                await _Client.LogEventAsync(tag, state).ConfigureAwait(false);
            };

        public static Func<string, string, Task> LogEventWithStringValueAsync =
            async (string tag, string value) =>
            {
                await _Client.LogEventAsync(tag, value).ConfigureAwait(false);
            };

        public static Func<string, double, Task> LogEventWithDoubleValueAsync =
            async (string tag, double value) =>
            {
                await _Client.LogEventAsync(tag, value).ConfigureAwait(false);
            };

        public static Func<Task> OneTimePingAsync =
            async () =>
            {
                await _Client.OneTimePingAsync().ConfigureAwait(false);
            };

        public static Func<Task> HeartbeatAsync =
            async () =>
            {
                await _Client.HeartbeatAsync().ConfigureAwait(false);
            };

        #endregion

        #region Initialize Methods

        /// <summary>
        /// The endpoint URL must parse as a Uri for proxy selection. The configuration is built and
        /// checked before the running client is touched, and Restart runs only once the check has
        /// passed.
        /// </summary>
        public static void Initialize(PlatinumConfig config, Action<Exception> exceptionCallback)
        {
            InitializeFileSystem(config);
            ProxySettings proxy = new ProxySettings { Proxy = _SelectProxy(new Uri(config.Onboarding.EndpointUrl)) };

            _Configuration = new MessageClientConfiguration
            {
                ApiKey = config.Onboarding.ApiKey,
                ApplicationVersion = config.ClientVersion.ToString(),
                FolderPath = System.IO.Path.Combine(config.OutputPath.FullName, "EventStore"),
                SecretKey = config.Onboarding.ApiSecret,
                Timeout = SixtySecondTimeout,
                UserProxy = proxy,
                WebSvcEndPoint = config.Onboarding.EndpointUrl
            };

            // On an invalid configuration the error is logged and a plain Exception reaches the
            // caller; no client is created or restarted.
            if (!_Configuration.IsValidConfiguration)
            {
                string message = "Invalid configuration";
                _Logger.Error(message);
                throw new Exception(message);
            }

            if (exceptionCallback != null)
            {
                // Only ExceptionDetails is forwarded, so the caller receives the Exception and not
                // the event args.
                _ExceptionHandler = (object sender, ExceptionReachedEventArgs ex) => { exceptionCallback(ex.ExceptionDetails); };
            }

            Restart();
            _Logger.Info("Event system client initialized.");
        }
    
        /// <summary>
        /// The old client is stopped and cleared before a new one is fetched, and the handler is
        /// attached before Start, so it is in place when the new client starts.
        /// </summary>
        private static void Restart()
        {
            Stop();
            _Client = _GetInstance(_Configuration, DecryptCallback);

            if (_Client != null && _ExceptionHandler != null)
            {
                _Client.ExceptionEvent += _ExceptionHandler;
            }

            Start();
        }

        /// <summary>
        /// Rebuilds the client only when the proxy choice changed. For example, with UseProxy false
        /// and no stored proxy it returns at once. If the selected proxy maps the endpoint to the
        /// same address as the stored one, it also returns. Otherwise the stored proxy is replaced
        /// or cleared and Restart runs.
        /// </summary>
        public static void ResetClientProxy()
        {
            Uri uri = new Uri(_Configuration.WebSvcEndPoint);

            System.Net.IWebProxy proxy = UseProxy ? _SelectProxy(uri) : null;

            if (proxy == null && _Configuration.UserProxy == null) { return; }
            // With no stored proxy the null-conditional yields null, Equals fails, and the client
            // is rebuilt with the newly selected proxy.
            if (proxy != null && proxy.GetProxy(uri).Equals(_Configuration.UserProxy?.Proxy.GetProxy(uri)))
            { return; }

            // When UseProxy is off, proxy is null here, so a stored proxy is cleared and the
            // client reconnects without one.
            _Configuration.UserProxy = UseProxy && proxy != null ? new ProxySettings { Proxy = proxy } : null;
            Restart();

            _Logger.Info(UseProxy ? "Impersonated Proxy." : "Connect without proxy.");
        }

        /// <summary>
        /// While ProxyFixRetries is below 5, each call adds one. Once it is 5, a call turns
        /// UseProxy off so the following reset drops the proxy. The counter is not reset in this
        /// method, and the reset runs in both branches.
        /// </summary>
        public static void ResetClientProxyForProxyFailed()
        {
            if (ProxyFixRetries < 5)
            {
                ProxyFixRetries++;
                _Logger.Error(($"Fixed proxy {ProxyFixRetries} times."));
            }
            else
            {
                UseProxy = false;
                _Logger.Error($"Stop fixing proxy. Already retried {ProxyFixRetries} times.");
            }

            ResetClientProxy();
        }

        /// <summary>
        /// Handed to the SDK as the string callback; it returns its input unchanged.
        /// </summary>
        private static string DecryptCallback(string value)
        {
            return value;
        }

        #endregion
    }
}
