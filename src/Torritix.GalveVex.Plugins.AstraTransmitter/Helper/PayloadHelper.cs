/*
 * Maps agent types to Astra SDK entities. GetDeviceProfile turns the system envelope into the
 * device and OS profile used by the client configuration. GetMessage turns a transmission data
 * unit into a message, with its payload units serialized as JSON. Both timestamps use one ISO-8601
 * style format.
 */
using System.Collections.Generic;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Interfaces;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.PluginInterfaces.Transmission;
using Newtonsoft.Json;
using static Torritix.GalveVex.Datatypes.Metadata.Client.System.System.V2.SystemBios_V2;

namespace Torritix.GalveVex.Plugins.Helper
{
	internal static class PayloadHelper
	{
		/// <summary>
		/// FFFFFFF drops trailing zero fraction digits: 12:00:00.5000000 prints as 12:00:00.5, and
		/// 12:00:00.0000000 prints as 12:00:00 with no dot. The Z is written as a literal.
		/// </summary>
		private static readonly string _timeUtcFormat = "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFZ";

		public static DeviceProfile? GetDeviceProfile(SystemEnvelope systemEnvelope)
		{
			if (null == systemEnvelope)
			{
				return null;
			}

			// A missing geo location id is sent as -1.
			OsProfile osProfile = new OsProfile()
			{
				OobeDate = systemEnvelope.OsInfo.OobeDate.ToDateTimeOffset().ToString(_timeUtcFormat),
				OsLanguage = systemEnvelope.OsInfo.OSLanguage,
				OSSKU = systemEnvelope.OsInfo.EditionID,
				OsVersion = systemEnvelope.OsInfo.CurrentVersion,
				GeoId = systemEnvelope.OsInfo.GeoLocationId == null ? -1 : (int)systemEnvelope.OsInfo.GeoLocationId
			};

			// ServiceTag fills both ServiceTag and SerialNumber. All system info fields are null
			// when SystemInfo is null.
			return new DeviceProfile()
			{
				Model = systemEnvelope.SystemInfo?.Name,
				ServiceTag = systemEnvelope.SystemInfo?.ServiceTag,
				Manufacturer = systemEnvelope.SystemInfo?.Manufacturer,
				SerialNumber = systemEnvelope.SystemInfo?.ServiceTag,

                OsProfile = osProfile
			};
		}

		public static Message GetMessage(TransmissionDataUnit dataUnit)
        {
            Message astraMessage = new Message();

			astraMessage.SchemaId = dataUnit.Configuration.SchemaId;
			astraMessage.DataClassification = dataUnit.Configuration.DataClassificationId;
			astraMessage.Priority = (int)dataUnit.Configuration.Priority;
			astraMessage.SchemaVersion = dataUnit.Configuration.SchemaVersion;
			astraMessage.Payload = JsonConvert.SerializeObject(dataUnit.PayloadUnits);
			astraMessage.CustomPayloadMetadata = new Dictionary<string, string>();
			// TID and EDT carry the data unit's id and creation time as custom metadata beside the
			// JSON payload.
			astraMessage.CustomPayloadMetadata.Add("TID", dataUnit.Id.ToString()); 
			astraMessage.CustomPayloadMetadata.Add("EDT", dataUnit.CreationTime.ToString(_timeUtcFormat)); 
            return astraMessage;
        }
	}
}
