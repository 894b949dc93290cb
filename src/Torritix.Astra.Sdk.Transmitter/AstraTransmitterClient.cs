using Torritix.Astra.Sdk.Transmitter.Common.BlobStorage;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.EventHub;
using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.Interfaces;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Common.MessageClient;
using Torritix.Astra.Sdk.Transmitter.Helper;
using Torritix.Astra.Sdk.Transmitter.Interfaces;
using System;
using System.Threading.Tasks;
using Torritix.Astra.Sdk.Transmitter.Common.DTO;

namespace Torritix.Astra.Sdk.Transmitter
{
    /// <summary>
    /// The AstraTransmitterClient contains the access of all the public interfaces of the Astra SDK. 
    /// </summary>
    public sealed class AstraTransmitterClient : IMessageTransmitter, IDisposable
    {
        #region Private fields

        /// <summary>
        /// Heart-beat payload. It is non-blank, so it passes the uploader's empty-payload
        /// precondition.
        /// </summary>
        private const string HB = "HB";
        /// <summary>
        /// Single shared client per process. Dispose clears it, so the next
        /// GetInstance(configuration) builds a new one.
        /// </summary>
        private static AstraTransmitterClient _instance;
        /// <summary>
        /// Guards creation of _instance only. Sends do not take this lock.
        /// </summary>
        private static readonly object InstanceLock = new object();
        private readonly IMessageUpload _messageUpload;
        /// <summary>
        /// BubbleException reads this. Once Dispose sets it to null, caught exceptions are never
        /// rethrown.
        /// </summary>
        internal ClientConfiguration Configuration;

        #endregion

        #region Public Method

        /// <summary>
        /// Dispose all the SDK resources
        /// </summary>
        public void Dispose()
        {
            // After this, calls on an already obtained reference pass a null configuration to the
            // uploader, which rejects it as a failed precondition.
            Configuration = null;
            _instance = null;
            SDKLogger.Dispose();
        }
        #endregion

        #region Public event

        /// <summary>
        /// Exception event handler for SDK.
        /// </summary>
        public delegate void ExceptionEventHandler(object sender, Common.Exceptions.ExceptionReachedEventArgs e);

        /// <summary>
        /// Raised only when an upload returns an unsuccessful result without throwing. Exceptions
        /// caught in the send methods go to BubbleException instead and do not raise this event.
        /// </summary>
        public event Common.Interfaces.ExceptionEventHandler ExceptionEvent;
        #endregion

        #region Constructor

        /// <summary>
        /// Private so that callers go through GetInstance(configuration). The uploader is wired to
        /// the shared BlobStorage and EventHub instances.
        /// </summary>
        private AstraTransmitterClient(ClientConfiguration configuration)
        {
            Configuration = configuration;
            _messageUpload = new MessageUpload(new DataUploaderProxy(), Common.BlobStorage.BlobStorage.Instance, EventHub.Instance);
            SDKLogger.Info("*************** SDK  Initialized ***************");
        }
        #endregion

        #region Public static method


        /// <summary>
        /// Returns the existing client instance. Throws if no instance has been created yet.
        /// </summary>
        internal static IMessageTransmitter GetInstance()
        {
            // Never creates a client. It requires an earlier successful call to the public
            // overload, and it throws again after Dispose.
            if (_instance != null)
                return _instance;
            throw new ArgumentException("Configuration is invalid. Please provide all the required configuration");
        }

        /// <summary>
        /// Returns the single client instance, creating it with the given configuration if needed.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static IMessageTransmitter GetInstance(ClientConfiguration configuration)
        {
            // Checked first because the logger is configured from this object on the next line.
            if (configuration == null)
                throw new ArgumentException("Configuration is invalid. Please provide all the required configuration");
            // Runs on every call, even when the configuration is invalid or a client already
            // exists, so a later call can change logging for the existing client.
            SDKLogger.ConfigureLogger(configuration);  
            if (configuration != null && configuration.IsValidConfiguration)
            {             
                // Double-checked creation: the outer test skips the lock once a client exists. The
                // inner test stops two racing callers from both constructing one. A later call
                // with a different configuration still gets the first client, and its
                // configuration is used only for the logger.
                if (_instance == null)
                {
                    lock (InstanceLock)
                    {
                        if (_instance == null)
                            _instance = new AstraTransmitterClient(configuration);

                        // Used only for the log line below. The match is case-insensitive on
                        // DomainName, which is dereferenced here and so must not be null. For
                        // example, "agent.api.ASTRA-TEST.example" logs "Test". A domain with none
                        // of the markers logs nothing.
                        string environmentName = string.Empty;
                        if (configuration.DomainName.ToLower().Contains(".astra-dev"))
                            environmentName = "Dev";
                        else if (configuration.DomainName.ToLower().Contains(".astra-test"))
                            environmentName = "Test";
                        else if(configuration.DomainName.ToLower().Contains(".astra-stage"))
                            environmentName = "Stage";

                        if(!string.IsNullOrEmpty(environmentName))
                            SDKLogger.Info("Endpoint configuration has been loaded successfully: " + environmentName);
                    }
                }

                return _instance;
            }
            // Thrown even when a client already exists, so every call must pass a valid
            // configuration.
            throw new ArgumentException("Configuration is invalid. Please provide all the required configuration");
        }
        #endregion

        #region Public   method

        /// <summary>
        /// Sends a heart-beat containing current tags to the cloud.
        /// </summary>
        /// <param name="token">Authorization key. Must be current to process a request.</param>
        /// <param name="appProfile">Application profile information, such as application name, version, etc.</param>
        /// <param name="schemaId">SchemaId tag for the message. Defaults to value 1.</param>
        /// <param name="schemaVersion">SchemaVersion tag for the message. Defaults to value 1.</param>
        /// <returns>Returns false if any error or exception is encountered.</returns>
        public bool SendHeartBeat(string token, ApplicationProfile appProfile,int schemaId = 1, int schemaVersion = 1)
        {
            // Created up front so the catch block has an object to record the failure on.
            UploadResult eventResult = new UploadResult();
            try
            {
                // The format uses 'T' and a literal Z, which is correct because the time is
                // UtcNow. The F specifiers drop trailing zero digits, so the fraction's length
                // varies between heart-beats.
                var message = new Message
                {
                    DataClassification = 30,
                    EventCreatedUtc = $"{DateTime.UtcNow:yyyy-MM-dd'T'HH:mm:ss.FFFFFFFZ}",
                    Payload = HB,
                    Priority = 10,
                    SchemaId = schemaId,
                    SchemaVersion = schemaVersion,
                    Token = token
                };
                SDKLogger.Debug("Start sending the heart-beat.");
                 eventResult = _messageUpload?.UploadMessage(message, Configuration, appProfile);
                string success = eventResult.Success ? "Success" : "Failed";
                SDKLogger.Info($"Send heart-beat status: {success}.");
                // Raises ExceptionEvent before returning when the uploader reported failure
                // without throwing.
                SubscribeEventException(eventResult);
            }
            catch (Exception exc)
            {
                SDKLogger.Error("Failed to send heart beat.", exc);
                eventResult.Exception = exc;
                eventResult.Success = false;
                // Rethrows only when BubbleSdkExceptions is set. Otherwise the caller gets false.
                BubbleException(exc);
            }
            return eventResult.Success;
        }

        /// <summary>
        /// Sends a heart-beat containing current tags to the cloud.
        /// </summary>
        /// <param name="token">Authorization key. Must be current to process the request.</param>
        /// <param name="appProfile">Application profile information, such as application name, version, etc.</param>
        /// <param name="schemaId">SchemaId tag for the message. Defaults to value 1.</param>
        /// <param name="schemaVersion">SchemaVersion tag for the message. Defaults to value 1.</param>
        /// <returns>Returns false if any error or exception is encountered.</returns>
        public async Task<bool> SendHeartBeatAsync(string token, ApplicationProfile appProfile, int schemaId = 1, int schemaVersion = 1)
        {
            
            UploadResult eventResult = new UploadResult();
            try
            {
                var message = new Message
                {
                    DataClassification = 30,
                    EventCreatedUtc = $"{DateTime.UtcNow:yyyy-MM-dd'T'HH:mm:ss.FFFFFFFZ}",
                    Payload = HB,
                    Priority = 10,
                    SchemaId = schemaId,
                    SchemaVersion = schemaVersion,
                    Token = token
                };
                SDKLogger.Debug("Start sending the heart-beat async.");
                eventResult = await _messageUpload?.UploadMessageAsync(message, Configuration, appProfile);
                string success = eventResult.Success ? "Success" : "Failed";
                SDKLogger.Info($"Send heart-beat async status: {success}.");
                SubscribeEventException(eventResult);
            }
            catch (Exception exc)
            {
                SDKLogger.Error("Failed to send heart beat.", exc);
                eventResult.Exception = exc;
                eventResult.Success = false;
                BubbleException(exc);
            }
            return eventResult.Success;
        }

        /// <summary>
        /// Sends a message (payload) containing information about the device to the cloud.
        /// </summary>
        /// <param name="message">Message to be sent.</param>
        /// <param name="appProfile">Application profile information, such as application name, version, etc.</param>
        /// <returns>Returns the result of the upload.</returns>
        public UploadResult SendMessage(Message message, ApplicationProfile appProfile)
        {
            UploadResult eventResult = new UploadResult();
            try
            {
                SDKLogger.Debug("Start sending the payload.");
                eventResult = _messageUpload?.UploadMessage(message, Configuration, appProfile);
                string success = eventResult.Success ? "Success" : "Failed";
                SDKLogger.Info($"Send payload status: {success}.");
                SubscribeEventException(eventResult);
            }
            catch (Exception exc)
            {
                SDKLogger.Error("Failed to upload payload", exc);
                eventResult.Exception = exc;
                eventResult.Success = false;
                BubbleException(exc);
            }
            // On a caught exception the caller gets the local result, with Exception set and
            // Success false.
            return eventResult;
        }

        /// <summary>
        /// Sends a message (payload) containing information about the device to the cloud.
        /// </summary>
        /// <param name="message">Message to be sent.</param>
        /// <param name="Appprofile">Application profile information, such as application name, version, etc.</param>
        /// <returns>Returns the result of the upload.</returns>
        public async Task<UploadResult> SendMessageAsync(Message message, ApplicationProfile Appprofile)
        {
            UploadResult eventResult = new UploadResult();
            try
            {
                SDKLogger.Debug("Start sending payload async.");
                eventResult =await _messageUpload?.UploadMessageAsync(message, Configuration, Appprofile);
                string success = eventResult.Success ? "Success" : "Failed";
                SDKLogger.Info($"Send payload async status: {success}.");
                SubscribeEventException(eventResult);
            }
            catch (Exception exc)
            {
                SDKLogger.Error("Failed to upload payload", exc);
                eventResult.Exception = exc;
                eventResult.Success = false;
                BubbleException(exc);
            }
            return eventResult;
        }
        #endregion

        #region Private method

        /// <summary>
        /// Bubble up the exception
        /// </summary>
        /// <param name="exc"></param>
        private void BubbleException(Exception exc)
        {
            // Returns silently when the configuration was cleared by Dispose or bubbling is off.
            if (Configuration != null && Configuration.BubbleSdkExceptions)
            {
                SDKLogger.Debug("Raise the bubble exception.");
                throw exc;
            }
        }

        /// <summary>
        /// Subscribe upload exceptions.
        /// </summary>
        /// <param name="uploadResult"></param>
        private void SubscribeEventException(UploadResult uploadResult)
        {
            // A null result is ignored, and successful results never raise the event.
            if (uploadResult != null && !uploadResult.Success)
            {
                SDKLogger.Debug("Upload failed.");
                ExceptionEvent?.Invoke(this, new ExceptionReachedEventArgs(uploadResult.Exception));
            }
        }
        #endregion
    }
}
