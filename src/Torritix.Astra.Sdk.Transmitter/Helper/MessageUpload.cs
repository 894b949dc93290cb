/*
 * Validates an outgoing message, builds its event-hub metadata, asks the data-uploader proxy for
 * an endpoint, then sends the metadata straight to the event hub or, when its size exceeds the
 * endpoint's small-payload limit, uploads the payload to blob storage and follows with a metadata
 * event. UploadMessage is the single working path, and UploadMessageAsync only runs it on the
 * thread pool. One UploadResult is created per call and mutated in turn by BlobUpload and
 * EventHubUpload. EventHubUpload reads the UploadType that BlobUpload sets to tell a metadata
 * follow-up from a direct small payload. Caught failures are mapped to a TransmissionAction and
 * passed with the configuration to the BubbleException helper.
 */
using Torritix.Astra.Sdk.Transmitter.Common.BlobStorage;
using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.Helper;
using Torritix.Astra.Sdk.Transmitter.Common.Interfaces;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata.BlobStorage;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata.EventHub;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;
using Torritix.Astra.Sdk.Transmitter.Interfaces;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Torritix.Astra.Sdk.Transmitter.Helper
{
    public class MessageUpload : IMessageUpload
    {
        private const int DirectUpload = 2;
        private readonly IDataUploaderProxy _dataUploaderProxy;
        private readonly IBlobStorage _blobStorage;
        /// <summary>
        /// Created once per instance; every catch in UploadMessage hands its exception and the
        /// configuration to it.
        /// </summary>
        private readonly BubbleException _bubbleException;
        private readonly IEventHub _eventHub;

        public MessageUpload(IDataUploaderProxy dataUploaderProxy, IBlobStorage blobStorage, IEventHub eventHub)
        {
            _dataUploaderProxy = dataUploaderProxy;
            _blobStorage = blobStorage;
            _eventHub = eventHub;
            _bubbleException = new BubbleException();
        }

        /// <summary>
        /// Preconditions are checked in order and the first that fails throws, which lands in the
        /// catch blocks below; the result is returned on every path that is not rethrown, with
        /// Success left at its default unless an upload succeeded.
        /// </summary>
        public UploadResult UploadMessage(Message message, ClientConfiguration configuration,
            ApplicationProfile appProfile)
        {
            var uploadResult = new UploadResult();
            // Assigned before the try, so even a failed call returns a result carrying an event
            // ID.
            uploadResult.EUID = Guid.NewGuid();
            try
            {
                if (message == null)
                    throw new PreconditionException("Message", "Message can not be empty.");
                if (configuration == null)
                    throw new PreconditionException("Astra Configuration", "Configuration can not be empty.");
                // Tested through ToString, so a payload object whose text is empty or whitespace
                // is rejected too.
                if (message.Payload == null || string.IsNullOrWhiteSpace(message.Payload.ToString()))
                    throw new PreconditionException("Payload", "Message payload can not be empty.");
                if (string.IsNullOrWhiteSpace(message.Token))
                    throw new PreconditionException("Authorization", "Authorization token can not be empty.");
                if (appProfile == null)
                    throw new PreconditionException("ApplicationProfile", "Application profile can not be empty.");
                if (configuration.DeviceProfile == null)
                    throw new PreconditionException("DeviceProfile", "Device profile can not be empty.");
                if (!HttpClientHelper.IsValidUrl(configuration.ServerURL))
                    throw new PreconditionException("ServerURL", "Empty or Invalid Server URL.");
                // Only filled when null, and it is stored on the caller's configuration, so later
                // calls with the same configuration reuse it.
                if (configuration.RetryEntities == null)
                    configuration.RetryEntities = Common.RetryLogic.RetryEntities
                        .GetInstance(); //Get a new instance everytime.

                SDKLogger.Info($"Send payload {{{message.SchemaId}:{message.SchemaVersion}:{message.Priority}:{message.DataClassification}}} for upload.");

                // GetBytes writes no byte-order mark even with the flag set, so data holds only
                // the payload bytes; for example, "héllo" gives 6 bytes.
                var data = new UTF8Encoding(true).GetBytes(message.Payload.ToString());
                var metadata = GetEventHubMetadata(message, configuration.DeviceProfile, appProfile, data.Length, uploadResult.EUID);
                // The route is chosen by the length of the metadata string, not by the payload
                // byte count; the payload bytes are used only when that metadata string is empty.
                var metadataSize = metadata.Length;

                SDKLogger.Debug("Payload upload details device profile:\n " + JsonConvert.SerializeObject(configuration.DeviceProfile));
                SDKLogger.Debug("Payload upload details application profile:\n " + JsonConvert.SerializeObject(appProfile));

                if (metadataSize == 0)
                    metadataSize = data.Length;

                var endpointInfo =
                    _dataUploaderProxy?.LoadEndPoint(configuration.DeviceProfile, message, configuration, appProfile, metadataSize);

                SDKLogger.Debug($"Received data upload endpoint.");

                SDKLogger.Info("Payload size is " + metadataSize + " bytes.");
                // A null limit converts to 0, so any nonzero size then takes the blob route; with
                // a limit of 1000 and 1200 characters of metadata, the blob path is chosen.
                if (metadataSize > Convert.ToInt32(endpointInfo?.SmallPayloadSizeLimitInBytes)) //BlobStorage
                {
                    if (endpointInfo.LargePayloadUploadPolicy == null)
                        throw new Exception($"Large payload endpoint is not available.");
                    SDKLogger.Info($"Sending large-payload and metadata with eventId {uploadResult.EUID}.");
                    return BlobUpload(configuration, endpointInfo, data, message, appProfile, uploadResult,
                        metadataSize);
                }

                SDKLogger.Info($"Sending small-payload with eventId {uploadResult.EUID}");
                // FirstOrDefault gives null when the policy list is empty, and that null is passed
                // on to the event hub.
                return EventHubUpload(configuration, endpointInfo.SmallPayloadUploadPolicies.FirstOrDefault(), metadata, configuration.DeviceProfile.ServiceTag, uploadResult);
            }
            catch (HttpRetryException httpRetryException) //Interval exception
            {
                SDKLogger.Error(httpRetryException.Message);
                // Reached directly or via EventHubUpload, which rethrows this type so it is marked
                // Retry here.
                uploadResult.TransmissionAction = TransmissionActionResult.Retry;

                _bubbleException.SubscribeBubbleException(httpRetryException, configuration);
            }
            catch (UnAuthorizedDeviceRegException unAuthorizedDeviceRegException) // Unauthorized Device exception
            {
                SDKLogger.Error(unAuthorizedDeviceRegException.Message);
                // An unauthorized device is the only case marked TerminateSDK.
                uploadResult.TransmissionAction = TransmissionActionResult.TerminateSDK;

                _bubbleException.SubscribeBubbleException(unAuthorizedDeviceRegException, configuration);
            }
            catch (ProxySettingException p) //Proxy exception
            {
                SDKLogger.Error(p.Message);
                // A proxy failure is the only case that asks for the policy to be refreshed as
                // well as retried.
                uploadResult.RefreshPolicy = true;
                uploadResult.TransmissionAction = TransmissionActionResult.Retry;

                _bubbleException.SubscribeBubbleException(p, configuration);
            }
            catch (NoInternetException n) // Internet connection lost exception
            {
                SDKLogger.Error(n.Message);
                uploadResult.TransmissionAction = TransmissionActionResult.Retry;

                _bubbleException.SubscribeBubbleException(n, configuration);
            }
            catch (SocketException n) // Connection closed unexpectedly
            {
                SDKLogger.Error("Socket exception: Network connection failed.");
                uploadResult.TransmissionAction = TransmissionActionResult.Retry;

                _bubbleException.SubscribeBubbleException(n, configuration);
            }
            catch (InvalidResponseException response) // Invalid response received
            {
                // No TransmissionAction is set for an invalid response.
                SDKLogger.Error(response.Message);

                _bubbleException.SubscribeBubbleException(response, configuration);
            }
            catch (Exception exception)
            {
                SDKLogger.Error(exception.Message);

                //check for exceptions here - if proxy set - redirect all exceptions to proxy logic, else throw original exception
                InternetProxyExceptionHandler.CheckForAndThrowProxySettingsException(configuration?.UserProxy, exception, uploadResult);

                _bubbleException.SubscribeBubbleException(exception, configuration);
            }
            return uploadResult;
        }

        public async Task<UploadResult> UploadMessageAsync(Message message, ClientConfiguration configuration,
            ApplicationProfile appProfile)
        {
            // The synchronous upload occupies a pool thread for its whole run, and no cancellation
            // is offered.
            return await Task.Run(() => UploadMessage(message, configuration, appProfile));
        }


        private UploadResult EventHubUpload(ClientConfiguration configuration,
            SmallPayloadUploadPolicy smallPayloadUploadPolicy, string metadata, string serviceTag,
            UploadResult uploadResult)
        {

            // True whenever BlobUpload is the caller, whether the blob upload succeeded or not;
            // the label is then "File Metadata" after a success and "File Metadata with error"
            // after a failure.
            var blobError = uploadResult.UploadType == "Blob";
            var filePath = blobError ? uploadResult.Success ? "File Metadata" : "File Metadata with error" : "Small payload";

            // Overwritten before sending, so after this call UploadType always reads "Event".
            uploadResult.UploadType = "Event";

            try
            {
                var response = _eventHub?.UploadMessage(configuration, smallPayloadUploadPolicy, metadata, serviceTag);
                if (response != null && response.UploadStatus)
                {
                    SDKLogger.Info(
                        $"{filePath} uploaded successfully having event ID {uploadResult.EUID}.");
                    // On a metadata follow-up, Success keeps the blob outcome; a failed blob whose
                    // error metadata is delivered ends with Success false and TransmissionAction
                    // Successful.
                    if (!blobError)
                    {
                        uploadResult.Success = true;
                    }
                    uploadResult.TransmissionAction = TransmissionActionResult.Successful;
                    return uploadResult;
                }
            }
            catch (HttpRetryException exception)
            {
                // Rethrown so UploadMessage's HttpRetryException catch marks the result for retry.
                throw exception;
            }
            catch (Exception exception)
            {
                // Any message mentioning an unknown host is shortened to a fixed text for the log.
                var errMsg = exception.Message.Contains("No such host is known")
                    ? "No such host is known."
                    : exception.Message;
                //check for exceptions here - if proxy set - redirect all exceptions to proxy logic, else throw original exception
                InternetProxyExceptionHandler.CheckForAndThrowProxySettingsException(configuration?.UserProxy, exception, uploadResult);

                SDKLogger.Error(
                    $"{filePath} payload failed to upload with event ID {uploadResult.EUID}.Errors: {errMsg}");
            }

            // Reached when the response is null or its UploadStatus is false; this method then
            // leaves Success and TransmissionAction as they were.
            return uploadResult;
        }

        private UploadResult BlobUpload(ClientConfiguration configuration, EndPointInfo endPointInfo, byte[] data,
            Message message, ApplicationProfile appProfile, UploadResult uploadResult, int totalDataLength)
        {
            uploadResult.UploadType = "Blob";
            // A new GUID per call keeps every uploaded blob name distinct.
            var fileName = Guid.NewGuid() + "-contents.json";
            var response = _blobStorage?.UploadFromString(configuration,
                endPointInfo.LargePayloadUploadPolicy, data, totalDataLength, fileName);
            var filePath = string.Empty;

            if (response.UploadStatus)
            {
                // Joins FolderPath with the part of FileKey after its last '/', so FolderPath "x/"
                // and FileKey "a/b/c.json" give "x/c.json"; a key with no '/' is used whole, since
                // LastIndexOf returns -1.
                filePath = response.FolderPath + response.FileKey?.Substring(response.FileKey.LastIndexOf('/') + 1,
                               response.FileKey.Length - response.FileKey.LastIndexOf('/') - 1);
                SDKLogger.Info($"Large payload {fileName} file uploaded succesfully and took {response.TimeTakenForUpload} (ms).");
                uploadResult.Success = true;
                uploadResult.TransmissionAction = TransmissionActionResult.Successful;
            }
            else
            {
                // Replaces the caller's payload with the error text so the metadata event reports
                // the failure instead of a file path.
                message.Payload = response.ExceptionMessage;
                uploadResult.Exception = new Exception(response.ExceptionMessage);
                SDKLogger.Error("Failed to upload " + fileName + " file.");
            }

            // The payload byte count goes into the metadata, while the blob upload was given the
            // metadata-based size.
            var metadata = GetBlobStorageMetadata(filePath, message, configuration.DeviceProfile, appProfile,
                response.TimeTakenForUpload, data.Length, uploadResult);

            // The return value is not needed because EventHubUpload updates the same uploadResult;
            // an HttpRetryException from it propagates to UploadMessage.
            EventHubUpload(configuration, endPointInfo.SmallPayloadUploadPolicies.FirstOrDefault(),
                metadata, configuration.DeviceProfile.ServiceTag, uploadResult);

            return uploadResult;
        }

        #region Private Method

        private string GetBlobStorageMetadata(string filekey, Message message, DeviceProfile deviceProfile,
            ApplicationProfile appProfile, string timeTakenForUpload, int size, UploadResult uploadResult)
        {
            var blobMetadata = new BlobStorageMetadata();

            if (uploadResult != null && uploadResult.Success)
            {
                // After a successful blob upload the caller's message payload becomes the blob
                // path.
                message.Payload = filekey;
            }

            if (!uploadResult.Success)
                timeTakenForUpload = "0";

            return BlobStorageMetadataPayload.GetMetaData(blobMetadata, appProfile,
                deviceProfile, timeTakenForUpload, size, message, uploadResult);
        }

        private string GetEventHubMetadata(Message message, DeviceProfile deviceProfile, ApplicationProfile appProfile, int size, Guid eventId)
        {
            // A fresh metadata object per call; the length of the string built from it decides the
            // upload route.
            var eventHubmetadata = new EventHubMetadata();
            return EventHubMetadataPayload.GetMetaData(eventHubmetadata, appProfile,deviceProfile, message, size, eventId);
        }
        #endregion
    }
}
