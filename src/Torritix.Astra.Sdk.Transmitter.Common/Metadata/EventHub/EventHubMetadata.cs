/*
 * Builds the JSON envelope for an event hub send, with the payload under "PL" and the metadata
 * under "MData", both required by Json.NET. GetMetaData checks its arguments and fills the
 * envelope in place with ingestion type 2, header schema version 1 and the current UTC send time.
 * It then runs MetadataFluentValidation over the profiles and returns indented JSON. Validation
 * and serialization failures both reach the caller as PreconditionException.
 */
using Newtonsoft.Json;
using System;

using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Common.Validations;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata.EventHub
{
    /// <summary>
    /// Both properties are overwritten by GetMetaData. Serializing with either one null makes
    /// Json.NET throw.
    /// </summary>
    public class EventHubMetadata
    {
        [JsonProperty("PL", Required = Required.Always)]
        public string Payload { get; set; }
        [JsonProperty("MData", Required = Required.Always)]
        public EventHubMetadataProfiles Metadata { get; set; }
    }
    public static class EventHubMetadataPayload
    {
        public static string GetMetaData(this EventHubMetadata metadata, ApplicationProfile applicationProfile, DeviceProfile deviceProfile, Message message, int originalSizeBytes, Guid eventId)
        {
            #region::Validator

            // The checks run in order, so with several bad arguments only the first is reported.
            // The metadata check comes last.
            if (message == null)
            {
                throw new PreconditionException("payload", "Message can not be empty.");
            }
            if (null == message.Payload || string.IsNullOrWhiteSpace(message.Payload))
            {
                throw new PreconditionException("payload", "Payload message can not be empty.");
            }
            if (applicationProfile == null)
            {
                throw new PreconditionException("applicationProfile", "Application profile can not be empty.");
            }
            if (deviceProfile == null)
            {
                throw new PreconditionException("deviceProfile", "Device profile can not be empty.");
            }
            if (metadata == null)
            {
                throw new PreconditionException("metadata", "metadata can not be null.");
            }

            #endregion
            // A UTC time with up to seven fraction digits. Trailing zeros are dropped, the decimal
            // point disappears when the fraction is zero, and a literal Z follows.
            string eventSentUTC = string.Format("{0:yyyy-MM-dd'T'HH:mm:ss.FFFFFFFZ}", DateTime.UtcNow);
            metadata.Payload = message.Payload;
            // Unlike the blob path, no direct upload time is set, and the size and event id come
            // straight from the caller.
            metadata.Metadata = new EventHubMetadataProfiles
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
                    IngestionType = 2,
                    HeaderSchemaVersion = 1
                },

                // Add Message Profile
                EventHubMessageProfile = new EventHubMessageProfile
                {
                    EventSentUtc = eventSentUTC,
                    OriginalSizeBytes = originalSizeBytes,
                    EventUniqueId = eventId,
                    EventCreatedUtc = message.EventCreatedUtc
                }

            };
            #region::Validator
            // Exceptions from the profile validator and from serialization are both rethrown as
            // PreconditionException carrying the original message, so a validation failure stops
            // serialization.
            try
            {
                // Validate Profile Information
                MetadataFluentValidation.Validate(metadata.Metadata.EventHubMessageProfile,
                    metadata.Metadata.ApplicationProfile, metadata.Metadata.MessageTypeProfile, metadata.Metadata.DeviceProfile);

                string serializedMetadata = JsonConvert.SerializeObject(metadata, Formatting.Indented);
                return serializedMetadata;
            }
            catch (Exception ex)
            {
                throw new PreconditionException($"EventHubMetadata failed validation", ex.Message);
            }
            #endregion
        }
    }
}
