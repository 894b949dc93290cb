/*
 * Builds the JSON envelope for a blob upload, with the payload under "PL" and the metadata
 * profiles under "MData". GetMetaData checks its inputs and then picks one of two shapes from
 * UploadResult.Success. A successful upload keeps the message payload, the caller's original size
 * and ingestion type 1. A failed upload replaces the payload with a flattened record parsed from
 * the upload exception's message, sizes it from that text and uses ingestion type 3. Both shapes
 * are filled by GetBlobMetadataProfiles, which stamps the send time and copies the profiles.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Common.Validations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata.BlobStorage
{
    /// <summary>
    /// Filled in place by GetMetaData, which overwrites both properties on each call.
    /// </summary>
    public class BlobStorageMetadata
    {

        [JsonProperty("PL")]
        public string Payload { get; set; }
        [JsonProperty("MData")]
        public BlobMetadataProfiles Metadata { get; set; }
    }

    public static class BlobStorageMetadataPayload
    {
        /// <summary>
        /// uploadResult is dereferenced below, so callers must always pass one.
        /// </summary>
        public static string GetMetaData(this BlobStorageMetadata metadata, ApplicationProfile applicationProfile, DeviceProfile deviceProfile,
            string uploadTimeInMS, int originalSizeBytes, Message message, UploadResult uploadResult)
        {
            #region::Validator

            // A whitespace-only payload is rejected as well as a null one. The checks run in
            // order, so only the first failing argument is reported.
            if (message == null)
            {
                throw new PreconditionException("payload", "Message can not be empty.");
            }
            if (null == message.Payload || string.IsNullOrWhiteSpace(message.Payload))
            {
                throw new PreconditionException("fileyKey", "File key can not be empty.");
            }
            if (applicationProfile == null)
            {
                throw new PreconditionException("applicationProfile", "Application profile can not be empty.");
            }
            if (deviceProfile == null)
            {
                throw new PreconditionException("deviceProfile", "Device profile can not be empty.");
            }

            #endregion
            if (!uploadResult.Success)
            {
                metadata.Payload = GetPayloadForFailedBlobUpload(uploadResult);
                // In this branch the size is the UTF-8 length of the error record, and the
                // originalSizeBytes argument is not used.
                int payloadSize = Encoding.UTF8.GetBytes(metadata.Payload.ToString()).Length;
                // Ingestion type 3 marks a failed upload and 1 a successful one. Both branches use
                // uploadResult.EUID as the event unique id.
                metadata.Metadata = GetBlobMetadataProfiles(message, applicationProfile, deviceProfile, uploadTimeInMS, payloadSize, 3, uploadResult.EUID);
            }
            else
            {
                metadata.Payload = message.Payload;
                metadata.Metadata = GetBlobMetadataProfiles(message, applicationProfile, deviceProfile, uploadTimeInMS, originalSizeBytes, 1, uploadResult.EUID);
            }

            // Any Json.NET error, such as a Required.Always member being null, is rethrown as
            // PreconditionException with the original message.
            try
            {
                string serializedMetadata = JsonConvert.SerializeObject(metadata, Formatting.Indented);
                return serializedMetadata;
            }
            catch (Exception ex)
            {
                throw new PreconditionException("BlobStorageMetadata failed validation", ex.Message);
            }

        }

        private static BlobMetadataProfiles GetBlobMetadataProfiles(Message message, ApplicationProfile applicationProfile, DeviceProfile deviceProfile,
            string uploadTimeInMS, int originalSizeBytes, int ingestionType, Guid eventId)
        {
            // A UTC time with up to seven fraction digits. Trailing zeros are dropped, the decimal
            // point disappears when the fraction is zero, and a literal Z follows.
            string eventSentUTC = string.Format("{0:yyyy-MM-dd'T'HH:mm:ss.FFFFFFFZ}", DateTime.UtcNow);
            return new BlobMetadataProfiles
            {
                CustomMetadata = message.CustomPayloadMetadata,
                // Add application profile
                ApplicationProfile = applicationProfile,

                // Add DeviceProfile
                DeviceProfile = deviceProfile,

                // Add message type profile
                MessageTypeProfile = new MessageTypeProfile
                {
                    DataTypeClassification = message.DataClassification,
                    Priority = message.Priority,
                    SchemaId = message.SchemaId,
                    SchemaVersion = message.SchemaVersion,
                    IngestionType = ingestionType,
                    HeaderSchemaVersion = 1
                },

                // Add Message Profile
                BlobStorageMessageProfile = new BlobStorageMessageProfile
                {
                    DirectUploadTimeInMS = uploadTimeInMS,
                    EventSentUtc = eventSentUTC,
                    OriginalSizeBytes = originalSizeBytes,
                    EventUniqueId = eventId,
                    EventCreatedUtc = message.EventCreatedUtc
                }
            };
        }

        /// <summary>
        /// Expects the exception message to be comma-separated "Key: Value" pairs holding exactly
        /// the keys BlobPath, Exception, FileName, FileSizeInBytes and Retries. "FileName: a.bin,
        /// FileSizeInBytes: 10, BlobPath: x/y, Retries: 3, Exception: Timeout" becomes "{  FN:
        /// a.bin,  FS: 10,  BP: x/y,  RTY: 3,  EX: Timeout}".
        /// </summary>
        private static string GetPayloadForFailedBlobUpload(UploadResult uploadResult)
        {
            string[] exceptionMessageKeyValuePairs = uploadResult.Exception.Message.Split(',');
            Dictionary<string, object> payloadDictionary = new Dictionary<string, object>();
            foreach (var item in exceptionMessageKeyValuePairs)
            {
                // Only the text between the first and second ": " is kept as the value. A pair
                // without ": " fails on index 1, and a repeated key makes Add throw.
                var messageKeyValue = item.Split(": ");
                payloadDictionary.Add(messageKeyValue[0].Trim(), messageKeyValue[1]);
            }

            // Keys are looked up by exact name, so a missing one throws KeyNotFoundException. Line
            // breaks and every double quote are then stripped from the indented JSON, while the
            // indentation spaces remain.
            string payload = JsonConvert.SerializeObject(new BlobStorageExceptionMetadata
            {
                BlobPath = payloadDictionary["BlobPath"].ToString(),
                Exception = payloadDictionary["Exception"].ToString(),
                FileName = payloadDictionary["FileName"].ToString(),
                FileSizeInBytes = payloadDictionary["FileSizeInBytes"].ToString(),
                Retries = payloadDictionary["Retries"].ToString()
            }, Formatting.Indented).Replace(Environment.NewLine, string.Empty).Replace(@"""", string.Empty);

            return payload;
        }
    }
}
