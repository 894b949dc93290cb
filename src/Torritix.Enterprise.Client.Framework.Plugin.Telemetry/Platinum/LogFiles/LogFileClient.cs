/*
 * Holds one process-wide log file upload client and exposes synchronous upload delegates for a
 * single file or a folder. Initialize builds and validates an upload configuration from
 * PlatinumConfig, fetches the client and attaches the exception handler. ResetLogFileClientProxy
 * rebuilds the client when the selected proxy changes. The failure variant counts retries before
 * turning proxy use off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torritix.Obviria.Logger;
using Torritix.Pla.LogFile.Capture.SDK.Entities;
using Torritix.Pla.LogFile.Capture.SDK.Exceptions;
using SdkLogFileClient = Torritix.Pla.LogFile.Capture.SDK.Methods.LogFileClient;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.LogFiles
{
    internal class LogFileClient : PlatinumClient
    {
        #region Private Fields

        /// <summary>
        /// Every client, whether from Initialize or from a proxy reset, is obtained through this
        /// delegate from the current configuration.
        /// </summary>
        private static readonly Func<LogFileClientConfiguration, SdkLogFileClient> _GetInstance = SdkLogFileClient.GetInstance;

        private static SdkLogFileClient _Client;
        private static LogFileClientConfiguration _Configuration;

        /// <summary>
        /// Passed as the configuration Timeout; the value is 600, against 60 for the event client.
        /// </summary>
        private const int TIMEOUT_SECONDS = 600;

        #endregion

        #region Public Properties

        /// <summary>
        /// Only clears the client; unlike the event client's Dispose it does not stop or dispose
        /// it.
        /// </summary>
        public static readonly Action Dispose = () =>
        {
            if (_Client == null) { return; }
            _Client.Clear();
        };

        #endregion

        #region Public Methods

        /// <summary>
        /// Both uploads call the current _Client synchronously and return the SDK's
        /// UploadResponseStatus. They need Initialize to have created a client first.
        /// </summary>
        public static readonly Func<string, List<KeyValuePair<string, string>>, UploadResponseStatus>
            UploadTextLogFile = (string path, List<KeyValuePair<string, string>> pairs)
                => { return _Client.UploadTextLogFile(path, pairs); };

        public static readonly Func<string, List<KeyValuePair<string, string>>, UploadResponseStatus>
            UploadTextLogFolder = (string path, List<KeyValuePair<string, string>> pairs)
                => { return _Client.UploadLogDirectory(path, pairs); };

        #endregion

        #region Initialize Methods
        /// <summary>
        /// Initialize the file upload client.
        /// </summary>
        public static void Initialize(PlatinumConfig config)
        {
            InitializeFileSystem(config);
            ProxySettings proxy = new ProxySettings { Proxy = _SelectProxy(new Uri(config.Onboarding.EndpointUrl)) };

            // FolderPath points at the same EventStore folder under OutputPath that the event
            // client uses.
            _Configuration = new LogFileClientConfiguration
            {
                ClientAppVersion = config.ClientVersion.ToString(),
                FolderPath = Path.Combine(config.OutputPath.FullName, "EventStore"),
                Timeout = TIMEOUT_SECONDS,
                UserProxy = proxy,
                WebSvcApiKey = config.Onboarding.ApiKey,
                WebSvcSecretKey = config.Onboarding.ApiSecret,
                WebSvcEndPoint = config.Onboarding.EndpointUrl,
                BubbleSdkExceptions = true
             };

            // The error is logged and thrown as a plain Exception, and no client is fetched.
            if (!_Configuration.IsValidConfiguration)
            {
                string message = "Invalid configuration";
                _Logger.Error(message);
                throw new Exception(message);
            }
            
            // The exception handler is attached only when a client is actually returned.
            _Client = _GetInstance(_Configuration);
            if (_Client != null)
            {
                _Client.ExceptionEvent += ExceptionHandler;
            }

            _Logger.Info("File event system initialized.");
        }

        private static void ExceptionHandler(object m, ExceptionReachedEventArgs e)
        {
        }

        /// <summary>
        /// Uses the same change test as the event client's reset. It returns when no proxy is
        /// wanted or stored, or when both proxies map the endpoint to the same address. Otherwise
        /// it replaces the client with one that uses the updated proxy.
        /// </summary>
        public static void ResetLogFileClientProxy()
        {
            Uri uri = new Uri(_Configuration.WebSvcEndPoint);
            System.Net.IWebProxy proxy = UseProxy ? _SelectProxy(uri) : null;

            if (proxy == null && _Configuration.UserProxy == null) { return; }
            if (proxy != null && proxy.GetProxy(uri).Equals(_Configuration.UserProxy?.Proxy.GetProxy(uri)))
            { return; }
            // The old client is cleared before the configuration changes and a replacement is
            // fetched.
            Clear();

            _Configuration.UserProxy = UseProxy && proxy != null ? new ProxySettings { Proxy = proxy } : null;
            _Client = _GetInstance(_Configuration);

            _Logger.Info(UseProxy ? "Impersonated Proxy." : "Connect without proxy.");
        }

        /// <summary>
        /// Same counting rule as the event client: below 5 each call adds one, and at 5 a call
        /// turns UseProxy off. The reset then runs in both branches.
        /// </summary>
        public static void ResetLogFileClientProxyForProxyFailed()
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

            ResetLogFileClientProxy();
        }
        #endregion

        /// <summary>
        /// Although declared after its users, this static readonly field is set during type
        /// initialization, before any static method here can run.
        /// </summary>
        private static readonly Action Clear = () =>
        {
            if (_Client == null) { return; }
            _Client.Clear();
        };
    }
}
